/*
 * Computes the drawing-coordinate rectangle of the current AutoCAD view from system variables and
 * stores its size and four corners in static fields of CadScreen, so GetCadScreenFourCoords must
 * run before those fields are read.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace GalraNex
{
   public static class ScreenTool
    {
        /// <summary>
        /// Every field is static, so one shared snapshot holds the last computed view; width and
        /// height are in drawing units, screen in pixels.
        /// </summary>
        public struct CadScreen
        {
            public static double width, height;
            public static Point2d screen;
            public static Point2d ptLeftTop;
            public static Point2d ptLeftBottom;
            public static Point2d ptRightTop;
            public static Point2d ptRightBottom;
        }
        public static void GetCadScreenFourCoords()
        {
            // 获取窗口中心坐标
            Point3d cFocus = (Point3d)Application.GetSystemVariable("VIEWCTR");
            // 显示区高度
            double dHeight = (double)Application.GetSystemVariable("VIEWSIZE");
            // 像素宽高
            Point2d pixel = (Point2d)Application.GetSystemVariable("SCREENSIZE");
            // 宽高比
            double dRatio = pixel.X / pixel.Y;
            // 显示区宽度
            double dWidth = dHeight * dRatio;
            // Width comes from the view height times the pixel aspect ratio, and each corner lies
            // half of it from the centre; e.g. SCREENSIZE 1600x800, VIEWSIZE 4, centre (10,5)
            // gives width 8 and left-top (6,7).
            Point2d ptLeftTop = new Point2d(cFocus.X - dWidth / 2, cFocus.Y + dHeight / 2);
            Point2d ptLeftBottom = new Point2d(cFocus.X - dWidth / 2, cFocus.Y - dHeight / 2);
            Point2d ptRightTop = new Point2d(cFocus.X + dWidth / 2, cFocus.Y + dHeight / 2);
            Point2d ptRightBottom = new Point2d(cFocus.X + dWidth / 2, cFocus.Y - dHeight / 2);
            CadScreen.width = dWidth;
	    CadScreen.height = dHeight;
            CadScreen.screen = pixel;
            CadScreen.ptLeftTop = ptLeftTop;
            CadScreen.ptLeftBottom = ptLeftBottom;
            CadScreen.ptRightTop = ptRightTop;
            CadScreen.ptRightBottom = ptRightBottom;
        }
        
    }
}
