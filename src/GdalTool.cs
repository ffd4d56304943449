/*
 * Turns the current view into an image file. CreateJpgFromLRP asks the tile fetcher to cut the
 * .lrp image to the view rectangle at one pixel per screen pixel and store it in a cache folder
 * beside the .lrp file. It then fills CadXYS with the lower-left corner and width at which CadTool
 * places the result. Log appends timestamped lines to hourly text files under a logs folder beside
 * the assembly.
 */
using LocaSpace.Toolkit;
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace GalraNex
{
    public static class GdalTool
    {
        /* 切片文件所在CAD的四至坐标 */
        public struct CadXYS
        {
            /// <summary>
            /// Lower-left X, Y and width in drawing units of the last cut image; static, so only
            /// one placement is kept.
            /// </summary>
            public static double X;
            public static double Y;
            public static double S;
        }

        /* 日志记录 */
        public static void Log(string fileName, string type, string content)
        {
            string base_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\logs";
            if (!Directory.Exists(base_path))
            {
                Directory.CreateDirectory(base_path);
            }

            base_path = base_path + "//" + fileName;
            if (!Directory.Exists(base_path))
            {
                Directory.CreateDirectory(base_path);
            }

            // Entries are grouped by a folder per day and a file per hour, so an entry at 14:05
            // goes to 14.txt in that day's folder.
            base_path = base_path + "\\" + DateTime.Now.ToString("yyyyMMdd");
            if (!Directory.Exists(base_path))
            {
                Directory.CreateDirectory(base_path);
            }

            base_path = base_path + "\\" + DateTime.Now.ToString("HH") + ".txt";
            if (!File.Exists(base_path))
            {
                FileStream f = File.Create(base_path);
                f.Close();
            }

            if (File.Exists(base_path))
            {
                StreamWriter sw = new StreamWriter(base_path, true, Encoding.Default);
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " >>> " + type + " >>> " + content);
                sw.Close();
            }
        }

        /* 从lrp文件生成生成待插入的jpg */
        public static bool CreateJpgFromLRP()
        {
            if (string.IsNullOrEmpty(ProjTool.ProjAssoFile.projFilePath)) return false;       // projFilePath为空时返回
            string path = Path.GetDirectoryName(ProjTool.ProjAssoFile.imgFilePath) + "\\cache";     // 切片缓存到当前影像文件目录下的cache文件夹
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // Drawing units per screen pixel: a view 2000 units wide on a 1000-pixel screen gives
            // 2.
            double resolution = (ScreenTool.CadScreen.ptRightBottom.X - ScreenTool.CadScreen.ptLeftTop.X) / ScreenTool.CadScreen.screen.X; //压缩比

            /* 进行切片 */
            ProjTool.ProjAssoFile.jpgFilePath = path + "\\" + Path.GetFileNameWithoutExtension(ProjTool.ProjAssoFile.imgFilePath) + ".tif";  //输出影像
            var boolFetchImageSuccess = LSOTileFetcher.FetchImage(
                ProjTool.ProjAssoFile.jpgFilePath,                  //输出切片影像路径
                ProjTool.ProjAssoFile.imgFilePath,                  //输入的lrp影像路径
                ScreenTool.CadScreen.ptLeftBottom.X,                //screen左下角坐标
                ScreenTool.CadScreen.ptLeftBottom.Y,
                ScreenTool.CadScreen.ptRightTop.X,                  //screen右上角坐标
                ScreenTool.CadScreen.ptRightTop.Y,
                resolution,  //压缩比
                ProjTool.ProjAssoFile.projFilePath,
                (EnumProjectStringType)1);

            double screenW = ScreenTool.CadScreen.screen.X;
            double screenH = ScreenTool.CadScreen.screen.Y;
            // Same value as resolution. Width is scale times screen width, and bottom Y is the top
            // edge minus scale times screen height; for example, top 500, scale 2 and 300 pixels
            // high give 500 - 600 = -100.
            double screenScale = (ScreenTool.CadScreen.ptRightBottom.X - ScreenTool.CadScreen.ptLeftTop.X) / ScreenTool.CadScreen.screen.X;
            CadXYS.X = ScreenTool.CadScreen.ptLeftTop.X;
            CadXYS.Y = ScreenTool.CadScreen.ptLeftTop.Y - screenScale * screenH;
            CadXYS.S = screenScale * screenW;

            // CadXYS is updated even when the fetch failed; callers insert only on true.
            return boolFetchImageSuccess;
        }
    }
}
