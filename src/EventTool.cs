/*
 * Watches the active document's view. Whenever the visible corners differ from the last ones seen,
 * it queues the ScreenReDraw command; when the document starts closing, it clears shared plugin
 * state. The last corners and boolIsUpdate are static. ViewChanged sets the flag and ScreenReDraw
 * clears it, so at most one redraw is queued at a time.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using Acapp = Autodesk.AutoCAD.ApplicationServices;

namespace GalraNex
{
    public static class EventTool
    {
        /// <summary>
        /// Corners from the previous view change; both start at the origin, so equal X values mark
        /// the first call.
        /// </summary>
        public static Point2d ptLeftTop = new Point2d(0, 0);
        public static Point2d ptRightBottom = new Point2d(0, 0);
        public static bool boolIsUpdate = false;    //控制视图更新

        /* 视图变化响应 */
        public static void ViewChanged(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(ProjTool.ProjAssoFile.imgFilePath))      // 待插入的影像为空时，返回
                {
                    return;
                }

                ScreenTool.GetCadScreenFourCoords();

                //判断两次视图范围是否相同
                if (ptLeftTop.X == ptRightBottom.X)   // 第一次无数据
                {
                    ptLeftTop = ScreenTool.CadScreen.ptLeftTop;
                    ptRightBottom = ScreenTool.CadScreen.ptRightBottom;
                }
                else
                {
                    if (ptLeftTop.X == ScreenTool.CadScreen.ptLeftTop.X &&
                        ptLeftTop.Y == ScreenTool.CadScreen.ptLeftTop.Y &&
                        ptRightBottom.X == ScreenTool.CadScreen.ptRightBottom.X &&
                        ptRightBottom.Y == ScreenTool.CadScreen.ptRightBottom.Y)        // 有数据 && 视图未改变时，返回
                    {
                        return;
                    }
                    else
                    {
                        ptLeftTop = ScreenTool.CadScreen.ptLeftTop;
                        ptRightBottom = ScreenTool.CadScreen.ptRightBottom;
                    }
                }

                // The redraw is queued on the command line rather than run inside the event; the
                // flag stays set until ScreenReDraw finishes.
                if (!boolIsUpdate)
                {
                    boolIsUpdate = true;
                    Document doc = Acapp.Core.Application.DocumentManager.MdiActiveDocument;
                    if (doc == null)
                    {
                        if (boolIsUpdate)
                        {
                            boolIsUpdate = false;
                        }
                        return;
                    }

                    doc.SendStringToExecute("ScreenReDraw\n", true, false, false);
                }
            }
            catch (System.Exception)
            {
            }
            
        }

        /* 关闭文档时，清空变量 */
        public static void BeginDocumentClose(object sender, DocumentBeginCloseEventArgs e)
        {
            /* 投影影像路径和投影文件路径清空 */
            ProjTool.ProjAssoFile.imgFilePath = string.Empty;
            ProjTool.ProjAssoFile.projFilePath = string.Empty;
            ProjTool.ProjInfo.prjStr = string.Empty;

            /* 光栅索引清空 */
            CadTool.atName = string.Empty;
            // With atName empty and objId null, the next insertion skips deleting a previous
            // definition.
            CadTool.objId = ObjectId.Null;
        }
    }
}
