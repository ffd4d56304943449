/*
 * Downloads the customer-service QR image from a fixed web address and returns it, or null when
 * the download or decoding throws.
 */
using System;
using System.IO;
using System.Net;

using System.Drawing;
 
namespace GalraNex
{
    public static class ImageTool
    {
        /* 获取客服二维码 */
        public static Image GetServiceQRCode()
        {
            Image image = null;
            try
            {
                WebClient web = new WebClient();
                byte[] bitmap = web.DownloadData("http://update.example/viewer/Config/cadplugin-service.png");
                MemoryStream stream = new MemoryStream(bitmap);
                image = Image.FromStream(stream);
            }
            catch (System.Exception)
            {
                return null;
            }
            return image;
        }
    }
}
