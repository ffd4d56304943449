/*
 * Builds the contact dialog. It is a fixed, centred window with a hint label docked along the top
 * and a picture box filling the rest. The picture box is zoomed to show whatever
 * ImageTool.GetServiceQRCode returns while the form is being constructed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalraNex
{
    /* 联系我们：显示客服二维码 */
    public class ContactForm : Form
    {
        public ContactForm()
        {
            this.Text = "联系我们";
            this.ClientSize = new Size(300, 330);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;

            Label lblHint = new Label();
            lblHint.Text = "扫描二维码联系客服";
            lblHint.TextAlign = ContentAlignment.MiddleCenter;
            lblHint.Dock = DockStyle.Top;

            /* 获取不到二维码时不显示图片 */
            PictureBox picQRCode = new PictureBox();
            picQRCode.Image = ImageTool.GetServiceQRCode();
            picQRCode.SizeMode = PictureBoxSizeMode.Zoom;
            picQRCode.Dock = DockStyle.Fill;

            // The picture is added before the label because docking starts from the last control
            // added. The label therefore takes its top strip first, and the picture fills only
            // what remains.
            this.Controls.Add(picQRCode);
            this.Controls.Add(lblHint);
        }
    }
}
