// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices): an in-memory drawing with
// block tables, block references and attributes; transactions have no undo. When the outermost
// transaction ends, the objects it opened are closed, and reading a closed one fails.
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    public struct ObjectId
    {
        internal DBObject Object { get; }
        internal ObjectId(DBObject obj) { Object = obj; }
        public RXClass ObjectClass => new RXClass(Object.DxfName);
    }

    public abstract class DBObject : IDisposable
    {
        public ObjectId ObjectId { get; internal set; }
        internal abstract string DxfName { get; }
        internal bool IsReadEnabled { get; set; } = true;
        protected T Read<T>(T value) => IsReadEnabled ? value : throw new InvalidOperationException("Not open for read");
        public void Dispose() { }
    }

    public class DBObjectCollection : List<DBObject>, IDisposable
    {
        public void Dispose() { }
    }

    public abstract class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
        /// <summary>
        /// Does nothing here; AutoCAD sets layer, colour, linetype and similar properties from the
        /// database's current defaults.
        /// </summary>
        public void SetDatabaseDefaults() { }
        public virtual void TransformBy(Matrix3d m) { }
        public virtual Extents3d GeometricExtents => throw new InvalidOperationException("No extents");
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public class Database
    {
        public ObjectId BlockTableId { get; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();

        /// <summary>
        /// Both arguments are ignored and only the block table with model space is made, where
        /// AutoCAD builds a full default drawing.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            BlockTable bt = new BlockTable();
            BlockTableId = bt.ObjectId = new ObjectId(bt);
            bt.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
        }
    }

    public class TransactionManager
    {
        private int _active;
        private readonly List<DBObject> _opened = new List<DBObject>();
        public Transaction StartTransaction() { _active++; return new Transaction(this); }

        internal void Open(DBObject obj)
        {
            obj.IsReadEnabled = true;
            _opened.Add(obj);
        }

        internal void End()
        {
            if (--_active > 0) return;
            _opened.ForEach(obj => obj.IsReadEnabled = false);
            _opened.Clear();
        }
    }

    public class Transaction : IDisposable
    {
        private TransactionManager _manager;
        internal Transaction(TransactionManager manager) { _manager = manager; }
        /// <summary>
        /// The mode is ignored here, so an object opened for read can be changed; AutoCAD refuses
        /// writes to it.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) { _manager.Open(id.Object); return id.Object; }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) => _manager.Open(obj);
        public void Commit() => Dispose();
        /// <summary>
        /// Disposing without Commit keeps every change here, whereas AutoCAD rolls back a
        /// transaction that was not committed.
        /// </summary>
        public void Dispose() { _manager?.End(); _manager = null; }
    }

    public class BlockTable : DBObject
    {
        private readonly Dictionary<string, ObjectId> _records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        internal override string DxfName => "TABLE";
        public bool Has(string name) => _records.ContainsKey(name);
        public ObjectId this[string name] => _records[name];

        public ObjectId Add(BlockTableRecord record)
        {
            record.ObjectId = new ObjectId(record);
            _records.Add(record.Name, record.ObjectId);
            return record.ObjectId;
        }
    }

    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        private readonly List<ObjectId> _entities = new List<ObjectId>();
        internal override string DxfName => "BLOCK_RECORD";
        private string _name;
        public string Name { get => Read(_name); set => _name = value; }

        public ObjectId AppendEntity(Entity entity)
        {
            entity.ObjectId = new ObjectId(entity);
            _entities.Add(entity.ObjectId);
            return entity.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => _entities.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockReference : Entity
    {
        internal override string DxfName => "INSERT";
        public ObjectId BlockTableRecord { get; }
        /// <summary>
        /// Always the same record as BlockTableRecord here; in AutoCAD a dynamic block's reference
        /// gives its dynamic definition, which can differ.
        /// </summary>
        public ObjectId DynamicBlockTableRecord => BlockTableRecord;
        private Matrix3d _transform;
        public Matrix3d BlockTransform { get => Read(_transform); set => _transform = value; }
        public Point3d Position => Point3d.Origin.TransformBy(BlockTransform);
        public AttributeCollection AttributeCollection { get; } = new AttributeCollection();

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            BlockTableRecord = blockTableRecord;
            BlockTransform = Matrix3d.Displacement(position.GetAsVector());
        }

        public override void TransformBy(Matrix3d m) => BlockTransform = BlockTransform.PreMultiplyBy(m);
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> _attributes = new List<ObjectId>();

        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            attribute.ObjectId = new ObjectId(attribute);
            _attributes.Add(attribute.ObjectId);
            return attribute.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => _attributes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class AttributeDefinition : Entity
    {
        internal override string DxfName => "ATTDEF";
        public string Tag { get; set; }
        public string TextString { get; set; }
    }

    public class AttributeReference : Entity
    {
        private string _text;
        internal override string DxfName => "ATTRIB";
        public string Tag { get; set; }
        public string TextString { get => Read(_text); set => _text = value; }
    }
}
