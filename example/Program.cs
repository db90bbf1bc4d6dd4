/*
 * Builds an in-memory drawing, defines and places two conveyor blocks, feeds the view model its
 * inputs and calls Generate, then lists what model space holds. The database is made the working
 * database and given an active document first. Every Block_Handler and Attribute_Handler call here
 * other than CreateBlockTableRecord opens HostApplicationServices.WorkingDatabase, and the editor
 * is reached through the active document. Each conveyor block carries a REFERENCE_DESIGNATION
 * attribute whose value on the placed reference is its designation, such as CV-101.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Block_Functions;
using System;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace CPMV.Example
{
    /// <summary>
    /// The host's part, as AutoCAD would play it: a drawing with two conveyors, the dialog's inputs
    /// from the arguments (Width Height Level Direction Mode), Select, then what model space holds.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Database db = new Database(true, true);
            HostApplicationServices.WorkingDatabase = db;
            Application.DocumentManager.MdiActiveDocument = new Document(db);

            // A straight conveyor, and a right divert turned 90 degrees about Z
            Conveyor(db, "CB6-3_ST-W_3000", Matrix3d.Displacement(new Vector3d(1000, 500, 300)), "CV-101",
                CentreLine(0, 0, 0, 3000, 0));
            // Rotation runs first and displacement second, so the divert's local end (2000,0,0)
            // turns to (0,2000,0) and then moves to (8000,2000,300); its second centre line starts
            // with a bulge of -0.2, so that segment is an arc.
            Conveyor(db, "CB6-3_DIVERT_2000_R", Matrix3d.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin)
                .PreMultiplyBy(Matrix3d.Displacement(new Vector3d(8000, 0, 300))), "CV-102",
                CentreLine(0, 0, 0, 2000, 0), CentreLine(-0.2, 0, 0, 1800, -600));

            // In place of the dialog
            CPMV_ViewModel vm = new CPMV_ViewModel();
            // Any other count of arguments leaves the view model's own values in place.
            if (args.Length == 5)
            {
                vm.Width = args[0];
                vm.Height = args[1];
                vm.Level = args[2];
                vm.Direction = args[3];
                vm.Selected_Mode = args[4];
            }
            Console.WriteLine($"Width {vm.Width}, Height {vm.Height}, Level {vm.Level}, {vm.Direction}, {vm.Selected_Mode}");
            vm.Generate();
            Console.WriteLine();

            // Print Model Space
            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)transaction.GetObject(db.BlockTableId, OpenMode.ForRead);
                foreach (ObjectId id in (BlockTableRecord)transaction.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                {
                    Entity entity = (Entity)transaction.GetObject(id, OpenMode.ForRead);
                    Console.Write(id.ObjectClass.DxfName);
                    if (entity is BlockReference br)
                    {
                        // false gives the name of the definition the reference points at;
                        // GetBlockName runs its own transaction inside this one.
                        Console.Write($" {Block_Handler.GetBlockName(id, false)} at {br.Position}");
                        foreach (ObjectId attId in br.AttributeCollection)
                        {
                            AttributeReference ar = (AttributeReference)transaction.GetObject(attId, OpenMode.ForRead);
                            Console.Write($" {ar.Tag}={ar.TextString}");
                        }
                    }
                    if (entity is Solid3d)
                        Console.Write($" from {entity.GeometricExtents.MinPoint} to {entity.GeometricExtents.MaxPoint}");
                    Console.WriteLine();
                }
                transaction.Commit();
            }
        }

        // Center Line on the layer the plug-in looks for: bulge, then x and y of each vertex
        private static Polyline CentreLine(double bulge, params double[] xy)
        {
            Polyline poly = new Polyline();
            poly.Layer = "TELROLOR_BLK_DET_C-LINE";
            // Values are taken in pairs, so xy needs an even count, and only the first vertex gets
            // the bulge, so only the first segment can be an arc; CentreLine(0, 0, 0, 3000, 0)
            // gives a straight line from (0,0) to (3000,0).
            for (int i = 0; i < xy.Length; i += 2) poly.AddVertexAt(i / 2, new Point2d(xy[i], xy[i + 1]), i == 0 ? bulge : 0, 0, 0);
            return poly;
        }

        /// <summary>
        /// The attribute is defined before the reference is inserted because InsertBlockReference
        /// copies only the definitions already in the block; a second conveyor with the same name
        /// reuses the first definition, and the centre lines passed with it are not added.
        /// </summary>
        private static void Conveyor(Database db, string name, Matrix3d place, string designation, params Entity[] centreLines)
        {
            ObjectId btrId = Block_Handler.CreateBlockTableRecord(db, name, centreLines);
            Block_Handler.AddAttributeFromBlockRec(btrId, "REFERENCE_DESIGNATION", "");
            Attribute_Handler.SetAttribute(Block_Handler.InsertBlockReference(btrId, place), "REFERENCE_DESIGNATION", designation);
        }
    }
}
