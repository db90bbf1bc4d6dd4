/*
 * Reads and builds blocks and their attributes, each method in its own transaction that it commits
 * before returning, so callers hold ObjectIds rather than open objects. CreateBlockTableRecord
 * works on the Database it is given, while every other method opens
 * HostApplicationServices.WorkingDatabase, so ids only line up when the two are the same drawing.
 * A block is built by CreateBlockTableRecord, AddAttributeFromBlockRec and then
 * InsertBlockReference, whose reference gets one attribute reference per attribute definition
 * present at that moment. SetAttribute and GetAttribute then reach a reference's attribute through
 * FindAttribute.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Block_Functions
{
    public static class Block_Handler
    {
        /// <summary>
        /// Returns null when the id is not a block reference, since the as-cast gives null and ?.
        /// carries it through.
        /// </summary>
        public static Matrix3d? GetTransformationMatrix(ObjectId id)
        {
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                BlockReference br = transaction.GetObject(id, OpenMode.ForRead) as BlockReference;
                Matrix3d? matrix = br?.BlockTransform;
                transaction.Commit();
                return matrix;
            }
        }

        /// <summary>
        /// Same pattern as above: the insertion point, or null for an id that is not a block
        /// reference.
        /// </summary>
        public static Point3d? GetBlockPosition(ObjectId id)
        {
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                BlockReference br = transaction.GetObject(id, OpenMode.ForRead) as BlockReference;
                Point3d? position = br?.Position;
                transaction.Commit();
                return position;
            }
        }

        /// <summary>
        /// With effectiveName the name of the dynamic block, which for a plain block is its own.
        /// </summary>
        public static string GetBlockName(ObjectId id, bool effectiveName)
        {
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                BlockReference br = transaction.GetObject(id, OpenMode.ForRead) as BlockReference;
                // Unlike the two readers above, a non-block id is not turned into null: br is null
                // here and reading it throws.
                ObjectId btrId = effectiveName ? br.DynamicBlockTableRecord : br.BlockTableRecord;
                BlockTableRecord btr = transaction.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;
                string name = btr.Name;
                transaction.Commit();
                return name;
            }
        }

        /// <summary>
        /// A name that is defined already returns that definition, so equal volumes share it.
        /// </summary>
        public static ObjectId CreateBlockTableRecord(Database db, string name, Entity[] entities)
        {
            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = transaction.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;
                // An existing name returns that definition as it is, and the entities passed stay
                // outside the database.
                if (bt.Has(name))
                {
                    transaction.Commit();
                    return bt[name];
                }
                // Create Block Definition
                BlockTableRecord btr = new BlockTableRecord();
                btr.Name = name;
                // The record goes into the table and the transaction before any entity is
                // appended, so the entities land in a record that belongs to the database.
                ObjectId btrId = bt.Add(btr);
                transaction.AddNewlyCreatedDBObject(btr, true);
                // An empty array gives an empty definition.
                foreach (Entity entity in entities)
                {
                    btr.AppendEntity(entity);
                    transaction.AddNewlyCreatedDBObject(entity, true);
                }
                transaction.Commit();
                return btrId;
            }
        }

        public static void AddAttributeFromBlockRec(ObjectId blockRecordId, string tag, string textString)
        {
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = transaction.GetObject(blockRecordId, OpenMode.ForWrite) as BlockTableRecord;
                // Skip if Tag Exists
                foreach (ObjectId id in btr)
                    if (transaction.GetObject(id, OpenMode.ForRead) is AttributeDefinition existing && existing.Tag == tag)
                    {
                        // Tags are compared exactly with ==, so calling twice with
                        // REFERENCE_DESIGNATION adds one definition, while a tag differing only in
                        // case adds another.
                        transaction.Commit();
                        return;
                    }
                // The text string becomes the default that InsertBlockReference copies into each
                // new reference.
                AttributeDefinition ad = new AttributeDefinition();
                ad.Tag = tag;
                ad.TextString = textString;
                btr.AppendEntity(ad);
                transaction.AddNewlyCreatedDBObject(ad, true);
                transaction.Commit();
            }
        }

        public static ObjectId InsertBlockReference(ObjectId blockRecordId, Matrix3d matrix)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord ms = transaction.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                BlockTableRecord btr = transaction.GetObject(blockRecordId, OpenMode.ForRead) as BlockTableRecord;
                // Insert Reference Placed by Matrix
                BlockReference br = new BlockReference(Point3d.Origin, blockRecordId);
                // Starting at the origin leaves the matrix to carry all placement:
                // Matrix3d.Displacement of (1000,500,300) puts the reference at (1000,500,300).
                br.TransformBy(matrix);
                // Always model space of the working database, whichever database holds the
                // definition.
                ObjectId brId = ms.AppendEntity(br);
                transaction.AddNewlyCreatedDBObject(br, true);
                // Add Attribute Reference for each Attribute Definition
                foreach (ObjectId id in btr)
                {
                    AttributeDefinition ad = transaction.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                    // Entities that are not attribute definitions, such as the centre lines, get
                    // no attribute reference.
                    if (ad == null) continue;
                    AttributeReference ar = new AttributeReference();
                    ar.Tag = ad.Tag;
                    ar.TextString = ad.TextString;
                    br.AttributeCollection.AppendAttribute(ar);
                    transaction.AddNewlyCreatedDBObject(ar, true);
                }
                transaction.Commit();
                return brId;
            }
        }

        /// <summary>
        /// Text of the first attribute with the tag, or null when the reference has none.
        /// </summary>
        public static string GetAttribute(ObjectId blockReferenceId, string tag)
        {
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                AttributeReference ar = Attribute_Handler.FindAttribute(transaction, blockReferenceId, tag, OpenMode.ForRead);
                string value = ar?.TextString;
                transaction.Commit();
                return value;
            }
        }
    }

    public static class Attribute_Handler
    {
        public static void SetAttribute(ObjectId blockReferenceId, string tag, string value)
        {
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                AttributeReference ar = FindAttribute(transaction, blockReferenceId, tag, OpenMode.ForWrite);
                // A tag the reference lacks changes nothing and raises no error.
                if (ar != null) ar.TextString = value;
                transaction.Commit();
            }
        }

        // Attribute Reference of the Block Reference with the Tag, null if none
        internal static AttributeReference FindAttribute(Transaction transaction, ObjectId blockReferenceId, string tag, OpenMode mode)
        {
            // An id that is not a block reference leaves br null and fails on the loop below
            // rather than returning null.
            BlockReference br = transaction.GetObject(blockReferenceId, OpenMode.ForRead) as BlockReference;
            foreach (ObjectId id in br.AttributeCollection)
            {
                AttributeReference ar = transaction.GetObject(id, mode) as AttributeReference;
                // The first match wins, compared case-sensitively; mode decides whether the match
                // comes back writable.
                if (ar != null && ar.Tag == tag) return ar;
            }
            return null;
        }
    }
}
