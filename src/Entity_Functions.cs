/*
 * Appends the given entities to model space of the database passed, in array order, registering
 * each with one transaction that is committed at the end; each entity must be new to any database.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Entity_Functions
{
    public static class Entity_Handler
    {
        public static void Insert_Entities_In_Ms(Entity[] entities, Database db)
        {
            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord ms = transaction.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                // Add Each Entity to Model Space
                foreach (Entity entity in entities)
                {
                    ms.AppendEntity(entity);
                    transaction.AddNewlyCreatedDBObject(entity, true);
                }
                transaction.Commit();
            }
        }
    }
}
