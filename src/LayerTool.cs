/*
 * Creates layers and changes the current layer of a drawing database, each call in its own
 * transaction. AddLayer reports its outcome as a status instead of throwing. SetCurrentLayer makes
 * an existing layer current and keeps the layer it replaced in one static field, which
 * SetBackFrontLayer later restores. That field is shared by all databases and callers, so only the
 * switch made last can be undone.
 */
using System;

using Autodesk.AutoCAD.DatabaseServices;

namespace GalraNex
{
    public static class LayerTool
    {
        /* 添加图层的结果 */
        public enum AddLayerStatus
        {
            OK,
            LayerNameExist,
            IllegalLayerName
        }

        public struct AddLayerResult
        {
            public AddLayerStatus status;
        }

        /* 切换前的当前图层 */
        private static ObjectId frontLayerId = ObjectId.Null;

        /* 新增图层 */
        public static AddLayerResult AddLayer(Database db, string layerName)
        {
            AddLayerResult result = new AddLayerResult();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                if (lt.Has(layerName))      // 图层已存在
                {
                    result.status = AddLayerStatus.LayerNameExist;
                    // Returning inside the using block disposes the transaction without committing
                    // it.
                    return result;
                }

                try
                {
                    LayerTableRecord ltr = new LayerTableRecord();
                    // Any exception thrown before Commit is reported as IllegalLayerName; an empty
                    // name is one such case.
                    ltr.Name = layerName;       // 非法图层名时抛出异常
                    lt.UpgradeOpen();
                    lt.Add(ltr);
                    tr.AddNewlyCreatedDBObject(ltr, true);
                    tr.Commit();
                    result.status = AddLayerStatus.OK;
                }
                catch (Exception)
                {
                    result.status = AddLayerStatus.IllegalLayerName;
                }
            }
            return result;
        }

        /* 设置当前图层，并记住原来的当前图层 */
        public static bool SetCurrentLayer(Database db, string layerName)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                if (!lt.Has(layerName))     // 图层不存在
                {
                    return false;
                }

                // The previous layer is saved only once the requested layer is found, so an
                // unknown name leaves the saved layer unchanged.
                frontLayerId = db.Clayer;
                db.Clayer = lt[layerName];
                tr.Commit();
            }
            return true;
        }

        /* 恢复原来的当前图层 */
        public static void SetBackFrontLayer(Database db)
        {
            if (!frontLayerId.IsNull)
            {
                db.Clayer = frontLayerId;
            }
        }
    }
}
