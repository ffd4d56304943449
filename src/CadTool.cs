/*
 * Manages the AutoCAD side of the overlay: a dedicated layer, a raster image definition and a
 * raster image entity in model space. Two static fields track the current insertion: atName is the
 * definition's key in the image dictionary and objId is the entity. Each new insertion first
 * erases the previous definition by that name. AddImageAttach is the entry point; it places and
 * sizes the image from GdalTool.CadXYS, sends it behind other geometry, and has LayerTool make the
 * plugin layer current before and restore layers after. Errors from most database operations are
 * caught and written to the console.
 */
using System;
using System.IO;

using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using ACAD = Autodesk.AutoCAD.ApplicationServices.Application;
using ACADException = Autodesk.AutoCAD.Runtime.Exception;

namespace GalraNex
{
    public static class CadTool
    {

        /* 获取当前CAD文档 */
        public static Document GetCurrentDocument()
        {
            // Uses CurrentDocument, while the rest of the plugin uses MdiActiveDocument.
            return Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.CurrentDocument;
        }

        /* 影像清除功能 */
        public static void ClearFileReference()
        {
            Database WorkingDb = HostApplicationServices.WorkingDatabase;
            // SetCurrentLayer reports whether the plugin layer exists. Clearing happens only then
            // and removes the definition by its stored name; a successful delete also empties
            // atName.
            if (LayerTool.SetCurrentLayer(WorkingDb, "图新CAD插件"))     // 图层是否存在
            {
                if (atName != "")
                {
                    DeleteFileReference(WorkingDb, atName);
                }

                LayerTool.SetBackFrontLayer(WorkingDb);
            }
        }
        
        /* 将jpg插入到CAD图层内 */
        public static ObjectId objId = ObjectId.Null;
        /// <summary>
        /// Dictionary key of the last inserted image definition, with objId above holding its
        /// entity; empty means none is tracked. Set by AddRasterImageDef, cleared by
        /// DeleteFileReference and BeginDocumentClose.
        /// </summary>
        public static string atName = "";
        public static void AddImageAttach()
        {
            Database WorkingDb = HostApplicationServices.WorkingDatabase;
            // If the layer exists the image goes onto it; otherwise the layer is created first and
            // the same insertion follows. In both branches an insertion exception is written to
            // the console and SetBackFrontLayer still runs.
            if (LayerTool.SetCurrentLayer(WorkingDb, "图新CAD插件"))     // 图层是否存在
            {
                try
                {
                    // Position and width come from GdalTool.CadXYS, and the file from jpgFilePath;
                    // CreateJpgFromLRP fills both.
                    WorkingDb.AddImageToModelSpace(ProjTool.ProjAssoFile.jpgFilePath, GdalTool.CadXYS.X, GdalTool.CadXYS.Y, GdalTool.CadXYS.S);
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                LayerTool.SetBackFrontLayer(WorkingDb);
            }
            else    // 图层不存在，新添加图层
            {
                if (CreateLayer())
                {
                    try
                    {
                        WorkingDb.AddImageToModelSpace(ProjTool.ProjAssoFile.jpgFilePath, GdalTool.CadXYS.X, GdalTool.CadXYS.Y, GdalTool.CadXYS.S);
                    }
                    catch (System.Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                    LayerTool.SetBackFrontLayer(WorkingDb);
                }
            }
        }

        /* 删除打开的jpg文件图层 */
        public static void DeleteEntity(this Database db)
        {
            // Either nothing has been inserted yet or BeginDocumentClose reset the id.
            if (objId == ObjectId.Null)
                return;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // ObjectId.GetObject opens through the top transaction started above. On an
                    // exception the message is printed and the transaction is disposed without
                    // commit, discarding the erase.
                    Entity entity = (Entity)objId.GetObject(OpenMode.ForWrite);
                    entity.Erase();
                    tr.Commit();
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
        }

        /* 删除光栅索引 */
        public static void DeleteFileReference(this Database db, string name)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    ObjectId dictID = RasterImageDef.GetImageDictionary(db);
                    DBDictionary dict = (DBDictionary)tr.GetObject(dictID, OpenMode.ForRead, false);
                    // GetAt throws when the name is missing; the error is then printed, nothing is
                    // committed, and atName keeps its value.
                    var myID = dict.GetAt(name);
                    var dBObject = tr.GetObject(myID, OpenMode.ForRead, false);

                    // Opened for read and upgraded only for the erase; atName is cleared only
                    // after the commit succeeds.
                    dBObject.UpgradeOpen();
                    dBObject.Erase();
                    dBObject.DowngradeOpen();
                    tr.Commit();
                    atName = "";
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /* 删除光栅索引 */
        public static void DeleteFileReference(string name)
        {
            // Same steps as the extension overload, but on the working database. The dictionary is
            // opened outside the try, so a failure there reaches the caller.
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ObjectId dictID = RasterImageDef.GetImageDictionary(db);
                DBDictionary dict = (DBDictionary)tr.GetObject(dictID, OpenMode.ForRead, false);

                try
                {
                    var myID = dict.GetAt(name);
                    var dBObject = tr.GetObject(myID, OpenMode.ForRead, false);

                    dBObject.UpgradeOpen();
                    dBObject.Erase();
                    dBObject.DowngradeOpen();
                    tr.Commit();
                    atName = "";
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

            }
        }

        /* 清空光栅索引字典 */
        public static void EmptyFileReference(this Database db)
        {
            // Erases the whole image dictionary in one step; exceptions are not caught here.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ObjectId dictID = RasterImageDef.GetImageDictionary(db);
                DBDictionary dict = (DBDictionary)tr.GetObject(dictID, OpenMode.ForRead, false);

                dict.UpgradeOpen();
                dict.Erase();
                dict.DowngradeOpen();
                tr.Commit();
            }
        }

        /* 将图片插入到CAD */
        public static void AddImageToModelSpace(this Database db, string imageFile, double screenX, double screenY, double screenScale)
        {
            //1.检查文件存在性
            if (!File.Exists(imageFile)) return;

            //1.1 删除之前的光栅索引
            if (atName != "")
                DeleteFileReference(db, atName);

            // 2. 创建事务
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                //2.1 使用块表、块表记录和光栅图样定义
                //2.1.1 打开块表以读取
                BlockTable blockTable = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                //2.1.2 打开模型空间以进行写操作
                BlockTableRecord modelSpace = (BlockTableRecord)trans.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                //2.1.3 添加光栅图像定义（函数代码：第3步）
                RasterImageDef imgDef = AddRasterImageDef(db, trans, imageFile);
                // Returning here disposes the transaction without commit, so nothing new is added;
                // the old definition is already gone.
                if (imgDef == null) return; //光栅图像定义未通过，则返回

                //2.2 创建光栅图像实体
                //2.2.1 创建光栅图像对象
                RasterImage imgEnt = new RasterImage();
                //2.2.2 设置光栅图像定义的ObjectId
                imgEnt.ImageDefId = imgDef.ObjectId;
                //2.2.3 选项：设置显示选项
                imgEnt.DisplayOptions = ImageDisplayOptions.Transparent;
                //2.2.4 将光栅图像实体添加到模型空间
                objId = modelSpace.AppendEntity(imgEnt);
                //2.2.5 将光栅图像实体添加到事务
                trans.AddNewlyCreatedDBObject(imgEnt, true);
                //2.2.6 设置光栅图像的关联反应器
                RasterImage.EnableReactors(true);
                //2.2.7 使用当前光栅图像对象获取其关联对象
                imgEnt.AssociateRasterDef(imgDef);

                //2.3 设置光栅图像的位置、缩放和旋转
                //2.3.1 插入点（中心点）
                Point3d insPoint = new Point3d(screenX, screenY, 0);

                // The orientation origin is the image's lower-left corner, which CadXYS gives as
                // the view's bottom-left. Width equals screenScale and height keeps the pixel
                // aspect ratio: for example, scale 1000 and a 1600x900 image give 1000 by
                // 1000*900/1600 = 562.5 units.
                double scale = screenScale;
                Vector3d orientX = new Vector3d(scale, 0, 0);
                Vector3d orientY = new Vector3d(0, scale * imgDef.Size.Y / imgDef.Size.X, 0);   // 计算高度时必须乘imgDef.Size.Y和imgDef.Size.X，否则将发生投影变形
                imgEnt.Orientation = new CoordinateSystem3d(insPoint, orientX, orientY);

                // 将影像置底
                DrawOrderTable tableToBottom = (DrawOrderTable)trans.GetObject(modelSpace.DrawOrderTableId, OpenMode.ForWrite);
                // Moves the new entity to the bottom of model space's draw order so drawing
                // geometry stays visible over it.
                ObjectIdCollection collectionToBottom = new ObjectIdCollection();
                collectionToBottom.Add(objId);
                tableToBottom.MoveToBottom(collectionToBottom);

                trans.Commit();
            }
        }

        /* 创建光栅图像索引 */
        public static RasterImageDef AddRasterImageDef(this Database db, Transaction trans, string imageFile)
        {
            //1. 创建光栅图像定义对象
            RasterImageDef imgDef = new RasterImageDef();

            // 2. 使用光栅图像定义字典
            ObjectId imgDictId;
            // Creates the named image dictionary on first use. Failing to get, create or open it
            // raises InvalidOperationException to the caller, outside the try below.
            imgDictId = RasterImageDef.GetImageDictionary(db);
            if (imgDictId.IsNull)
                imgDictId = RasterImageDef.CreateImageDictionary(db);
            if (imgDictId.IsNull)
                throw new InvalidOperationException("Failed to get or create image dictionary.");
            //2.1 使用光栅图像定义字典
            DBDictionary imgDict;
            imgDict = (DBDictionary)trans.GetObject(imgDictId, OpenMode.ForRead);
            if (imgDict == null)
                throw new InvalidOperationException("Failed to open image dictionary.");
            //2.2 设置光栅图像定义
            try
            {
                // Load reads the file from disk. Any failure in this block disposes the definition
                // and returns null, which makes AddImageToModelSpace abort.
                imgDef.SourceFileName = imageFile;
                imgDef.Load();

                //3. 读取光栅图像定义
                string name = RasterImageDef.SuggestName(imgDict, imageFile);
                //3.1 将光栅图像定义添加到光栅图像定义字典
                imgDict.UpgradeOpen();
                if (imgDict.SetAt(name, imgDef).IsNull)
                    throw new InvalidOperationException("Failed to add image definition to image dictionary.");
                atName = name;
                //3.2 将光栅图像定义添加到事务中
                trans.AddNewlyCreatedDBObject(imgDef, true);
                //3.3 修改光栅图像定义字典
                imgDict.DowngradeOpen();
            }
            catch
            {
                imgDef.Dispose();
                return null;
            }

            return imgDef;
        }

        /* 新增自定义图层 */
        public static bool CreateLayer()
        {
            // Succeeds when the layer was added or already exists; any other status from
            // LayerTool.AddLayer gives false, and LoadLRP then skips insertion.
            bool flag = true;
            Database WorkingDb = HostApplicationServices.WorkingDatabase;

            /* 添加新图层 */
            var addLayerResult = LayerTool.AddLayer(WorkingDb, "图新CAD插件");
            if (addLayerResult.status != LayerTool.AddLayerStatus.OK &&
                addLayerResult.status != LayerTool.AddLayerStatus.LayerNameExist)
            {
                flag = false;
            }

            return flag;
        }
    }
}
