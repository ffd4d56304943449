/*
 * Builds the notice shown when the licence can't be used. It is a fixed, centred window whose
 * message fills the space above an OK button docked at the bottom, and the button only closes the
 * window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalraNex
{
    /* 许可证不可用时的提示窗口 */
    public class LicenceForm : Form
    {
        public LicenceForm()
        {
            this.Text = "许可提示";
            this.ClientSize = new Size(320, 120);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;

            Label lblHint = new Label();
            lblHint.Text = "许可证不可用或已过期，请联系我们获取授权。";
            lblHint.TextAlign = ContentAlignment.MiddleCenter;
            lblHint.Dock = DockStyle.Fill;

            Button btnOK = new Button();
            btnOK.Text = "确定";
            btnOK.Dock = DockStyle.Bottom;
            btnOK.Click += (sender, e) => this.Close();

            // The label goes in first, so the button, added last, is docked to the bottom before
            // the label fills the rest.
            this.Controls.Add(lblHint);
            this.Controls.Add(btnOK);
        }
    }
}
