/*
 * Extends a ribbon button so it shows a normal image and swaps to a hover image while the pointer
 * is over it. The constructor wires the mouse handlers, SetImg loads the normal image and records
 * its path, and callers set ImgHoverFileName. Each handler reloads the bitmap from its path on
 * every event.
 */
using Autodesk.Windows;
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace GalraNex
{
    public class RibbonButtonEX : RibbonButton
    {
        public string ImgFileName
        {
            get { return imgFileName; }
            set { imgFileName = value; }
        }
        public string ImgHoverFileName
        {
            get { return imgHoverFileName; }
            set { imgHoverFileName = value; }
        }

        private string imgFileName = string.Empty;
        private string imgHoverFileName = string.Empty;
        public RibbonButtonEX(string name, RibbonItemSize size, Orientation orient, string cmd)
        {
            this.Name = name;
            this.Text = name;
            this.ShowText = true;
            this.MouseEntered += This_MouseEntered;
            this.MouseLeft += This_MouseLeft;
            this.Size = size;
            this.Orientation = orient;
            CommandHandler = new RibbonCommandHandler();
            CommandParameter = cmd + " ";
            ShowImage = true;
        }

        public void SetImg(string imgFileName)
        {
            // Uri needs an absolute path, so a relative file name throws here; Image and
            // LargeImage share one bitmap, so both sizes show the same picture.
            Uri u = new Uri(imgFileName);
            BitmapImage bi = new BitmapImage(u);
            Image = bi;
            LargeImage = bi;
            this.ImgFileName = imgFileName;
        }

        private void This_MouseLeft(object sender, EventArgs e)
        {
            // An empty path means SetImg was never called, so the button keeps whatever it shows;
            // the field starts as string.Empty, not null.
            if (imgFileName != "")
            {
                RibbonButton self = (RibbonButton)sender;
                Uri u = new Uri(this.imgFileName);
                BitmapImage bi = new BitmapImage(u);
                self.Image = bi;
                self.LargeImage = bi;
            }
        }

        private void This_MouseEntered(object sender, EventArgs e)
        {
            // With no hover image, entering changes nothing.
            if (this.ImgHoverFileName != "")
            {
                RibbonButton self = (RibbonButton)sender;
                Uri u = new Uri(this.ImgHoverFileName);
                BitmapImage bi = new BitmapImage(u);
                self.Image = bi;
                self.LargeImage = bi;
            }
        }
    }
}
