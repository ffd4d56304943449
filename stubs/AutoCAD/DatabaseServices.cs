/*
 * Stand-in for the CAD program's drawing database (Autodesk.AutoCAD.DatabaseServices): an in-memory
 * database with only what the plug-in uses. An id holds its object; transactions change the database
 * at once, so Commit keeps what is done and nothing is rolled back. An object that a transaction opens
 * stays open, for read or for write, until the transaction ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

    public enum ImageDisplayOptions { Show = 1, ShowUnAligned = 2, Clip = 4, Transparent = 8 }

    public struct ObjectId
    {
        private readonly DBObject target;

        internal ObjectId(DBObject target) { this.target = target; }

        public static ObjectId Null { get { return new ObjectId(); } }
        public bool IsNull { get { return target == null; } }
        public bool IsErased { get { return target != null && target.IsErased; } }

        /* An erased object is no longer found. */
        public DBObject GetObject(OpenMode mode)
        {
            // This works without any transaction and ignores mode, whereas the CAD program's
            // ObjectId.GetObject needs an open top transaction.
            if (IsNull || IsErased)
                throw new Runtime.Exception(IsNull ? "eNullObjectId" : "eWasErased");
            return target;
        }

        public static bool operator ==(ObjectId a, ObjectId b) { return a.target == b.target; }
        public static bool operator !=(ObjectId a, ObjectId b) { return a.target != b.target; }
        public override bool Equals(object obj) { return obj is ObjectId && (ObjectId)obj == this; }
        public override int GetHashCode() { return IsNull ? 0 : target.GetHashCode(); }
    }

    public class DBObject : IDisposable
    {
        public ObjectId ObjectId { get; private set; }
        public bool IsErased { get; private set; }

        public virtual void Erase() { IsErased = true; }
        internal bool IsWriteEnabled;

        public void UpgradeOpen()
        {
            if (IsWriteEnabled)
                throw new Runtime.Exception("eWasOpenForWrite");
            IsWriteEnabled = true;
        }

        public void DowngradeOpen() { IsWriteEnabled = false; }
        /// <summary>
        /// This does nothing here. In the CAD program, Dispose closes an object opened without a
        /// transaction and frees one that is not in a database.
        /// </summary>
        public void Dispose() { }

        internal ObjectId AddToDatabase() { return ObjectId = new ObjectId(this); }
    }

    public class Entity : DBObject
    {
        public string Layer { get; set; }
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public class Database
    {
        private readonly BlockTable blockTable = new BlockTable();
        private readonly LayerTable layerTable = new LayerTable();
        internal DBDictionary ImageDictionary;

        public Database()
        {
            BlockTableId = blockTable.AddToDatabase();
            LayerTableId = layerTable.AddToDatabase();
            blockTable.Add(new BlockTableRecord(this, BlockTableRecord.ModelSpace));
            Clayer = layerTable.Add(new LayerTableRecord { Name = "0" });
        }

        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        /* The current layer. */
        public ObjectId Clayer { get; set; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();

        internal BlockTableRecord ModelSpace
        {
            get { return (BlockTableRecord)blockTable[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead); }
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() { return new Transaction(); }
    }

    public class Transaction : IDisposable
    {
        private readonly List<DBObject> opened = new List<DBObject>();

        public DBObject GetObject(ObjectId id, OpenMode mode) { return GetObject(id, mode, false); }

        /// <summary>
        /// openErased is ignored, so an erased object always throws eWasErased here, whereas the
        /// CAD program opens it when openErased is true.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            DBObject obj = id.GetObject(mode);
            obj.IsWriteEnabled |= mode == OpenMode.ForWrite;
            opened.Add(obj);
            return obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        public void Commit() { }
        public void Dispose() { opened.ForEach(obj => obj.IsWriteEnabled = false); }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        protected string name;

        /* A symbol name is not empty and holds none of < > / \ " : ; ? * | , = ` */
        public string Name
        {
            get { return name; }
            set
            {
                if (string.IsNullOrWhiteSpace(value) || value.IndexOfAny("<>/\\\":;?*|,=`".ToCharArray()) >= 0)
                    throw new Runtime.Exception("eInvalidInput");
                name = value;
            }
        }
    }

    public abstract class SymbolTable : DBObject
    {
        private readonly Dictionary<string, ObjectId> records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public ObjectId this[string key] { get { return records[key]; } }
        public bool Has(string key) { return key != null && records.ContainsKey(key); }
        /// <summary>
        /// Adds with no checks: an existing name is replaced and the table need not be open for
        /// write. The CAD program throws eDuplicateRecordName or eNotOpenForWrite in those cases.
        /// </summary>
        public ObjectId Add(SymbolTableRecord value) { return records[value.Name] = value.AddToDatabase(); }
    }

    public class BlockTable : SymbolTable
    {
    }

    public class LayerTable : SymbolTable
    {
    }

    public class LayerTableRecord : SymbolTableRecord
    {
    }

    public class BlockTableRecord : SymbolTableRecord
    {
        public const string ModelSpace = "*Model_Space";

        /* The block's entities in draw order, the bottom one first. */
        internal readonly List<Entity> Entities = new List<Entity>();
        private readonly Database database;

        internal BlockTableRecord(Database database, string blockName)
        {
            this.database = database;
            name = blockName;
            DrawOrderTableId = new DrawOrderTable(Entities).AddToDatabase();
        }

        public ObjectId DrawOrderTableId { get; }

        /* The entity goes on the current layer, last in draw order. */
        public ObjectId AppendEntity(Entity entity)
        {
            entity.Layer = ((LayerTableRecord)database.Clayer.GetObject(OpenMode.ForRead)).Name;
            Entities.Add(entity);
            return entity.AddToDatabase();
        }
    }

    public class DrawOrderTable : DBObject
    {
        private readonly List<Entity> order;

        internal DrawOrderTable(List<Entity> order) { this.order = order; }

        public void MoveToBottom(ObjectIdCollection objectIds)
        {
            List<Entity> moved = objectIds.Select(id => (Entity)id.GetObject(OpenMode.ForRead)).ToList();
            order.RemoveAll(moved.Contains);
            order.InsertRange(0, moved);
        }
    }

    public class ObjectIdCollection : List<ObjectId>
    {
    }

    public class DBDictionary : DBObject
    {
        private readonly Dictionary<string, ObjectId> entries = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string entryName)
        {
            ObjectId id;
            return entries.TryGetValue(entryName, out id) && !id.IsErased;
        }

        public ObjectId GetAt(string entryName)
        {
            if (!Contains(entryName))
                throw new Runtime.Exception("eKeyNotFound");
            return entries[entryName];
        }

        public ObjectId SetAt(string searchKey, DBObject newValue) { return entries[searchKey] = newValue.AddToDatabase(); }
    }

    public class RasterImageDef : DBObject
    {
        internal readonly List<RasterImage> Images = new List<RasterImage>();

        public string SourceFileName { get; set; }
        /* The picture's size in pixels. */
        public Vector2d Size { get; private set; }

        /* Read through a FileStream: the path may carry "\\", which libgdiplus does not map. */
        public void Load()
        {
            using (FileStream stream = new FileStream(SourceFileName, FileMode.Open, FileAccess.Read))
            using (Image image = Image.FromStream(stream))
            {
                Size = new Vector2d(image.Width, image.Height);
            }
        }

        /* Erasing a definition erases the images associated with it, as the image reactors do. */
        public override void Erase()
        {
            base.Erase();
            Images.ForEach(image => image.Erase());
        }

        public static ObjectId GetImageDictionary(Database database)
        {
            DBDictionary dictionary = database.ImageDictionary;
            return dictionary == null || dictionary.IsErased ? ObjectId.Null : dictionary.ObjectId;
        }

        public static ObjectId CreateImageDictionary(Database database)
        {
            database.ImageDictionary = new DBDictionary();
            return database.ImageDictionary.AddToDatabase();
        }

        /* The file's name, made unique among the dictionary's live names. */
        public static string SuggestName(DBDictionary dictionary, string fileName)
        {
            string name = Path.GetFileNameWithoutExtension(fileName.Replace('\\', '/'));
            string suggested = name;
            for (int i = 1; dictionary.Contains(suggested); i++)
                suggested = name + i;
            return suggested;
        }
    }

    public class RasterImage : Entity
    {
        private static bool reactorsEnabled;

        public ObjectId ImageDefId { get; set; }
        public ImageDisplayOptions DisplayOptions { get; set; }
        public CoordinateSystem3d Orientation { get; set; }

        public static void EnableReactors(bool enable) { reactorsEnabled = enable; }

        public void AssociateRasterDef(RasterImageDef imageDef)
        {
            if (reactorsEnabled)
                imageDef.Images.Add(this);
        }
    }
}
