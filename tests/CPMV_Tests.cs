/*
 * Tests drive CPMV_ViewModel with string inputs as the dialog does, against a new in-memory
 * Database that the constructor makes both the working database and the active document. Each test
 * inserts conveyor blocks whose definitions hold centre-line polylines and a REFERENCE_DESIGNATION
 * attribute, calls Generate, then reads model space back. Checks look at the rounded extents of
 * the single swept solid or at the volume block references and definitions.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Block_Functions;
using Entity_Functions;
using CPMV.Properties;
using System;
using System.IO;
using System.Linq;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace CPMV.Tests
{
    // The drawing and the settings are shared by the whole process, so these run one at a time.
    public class CPMV_Tests
    {
        /// <summary>
        /// Centre lines are found by this layer: the same 3000 line on layer "0" yields no volume.
        /// </summary>
        private const string CLine = "TELROLOR_BLK_DET_C-LINE";
        /// <summary>
        /// Same placement as Straight's default, so conveyors built with either share the origin
        /// (1000, 500, 300).
        /// </summary>
        private static readonly Matrix3d At300 = Matrix3d.Displacement(new Vector3d(1000, 500, 300));
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts from an empty drawing.
        /// </summary>
        private readonly Database _db = new Database(true, true);

        /// <summary>
        /// The view model reaches the drawing through these shared globals, so they must point at
        /// this test's database before Generate runs.
        /// </summary>
        public CPMV_Tests()
        {
            HostApplicationServices.WorkingDatabase = _db;
            Application.DocumentManager.MdiActiveDocument = new Document(_db);
        }

        /// <summary>
        /// Takes x,y pairs in order: (0, 0, 3000, 0) gives a two-vertex straight line with no bulge
        /// or width.
        /// </summary>
        private static Polyline Line(string layer, params double[] xy)
        {
            Polyline poly = new Polyline { Layer = layer };
            for (int i = 0; i < xy.Length; i += 2) poly.AddVertexAt(i / 2, new Point2d(xy[i], xy[i + 1]), 0, 0, 0);
            return poly;
        }

        private DBObject Open(ObjectId id) => _db.TransactionManager.StartTransaction().GetObject(id, OpenMode.ForRead);
        private BlockTable Table => (BlockTable)Open(_db.BlockTableId);

        // A conveyor block with its centre lines and a REFERENCE_DESIGNATION, inserted by matrix
        private void Conveyor(string name, Matrix3d place, string designation, params Entity[] centreLines)
        {
            // Builds the definition from the centre lines, gives it an empty attribute definition,
            // then inserts it and sets the designation on the reference.
            ObjectId btrId = Block_Handler.CreateBlockTableRecord(_db, name, centreLines);
            Block_Handler.AddAttributeFromBlockRec(btrId, "REFERENCE_DESIGNATION", "");
            Attribute_Handler.SetAttribute(Block_Handler.InsertBlockReference(btrId, place), "REFERENCE_DESIGNATION", designation);
        }

        /// <summary>
        /// Defaults give a 3000 long centre line along X, inserted at (1000, y, 300).
        /// </summary>
        private void Straight(string name = "CB6-3_ST-W_3000", double y = 500, string designation = "CV-101") =>
            Conveyor(name, Matrix3d.Displacement(new Vector3d(1000, y, 300)), designation, Line(CLine, 0, 0, 3000, 0));

        // Fills the view model as the dialog's bindings do, presses Select and returns model space
        private Entity[] Generate(string width, string height, string level, string direction, string mode)
        {
            CPMV_ViewModel vm = new CPMV_ViewModel();
            vm.Width = width;
            vm.Height = height;
            vm.Level = level;
            vm.Direction = direction;
            vm.Selected_Mode = mode;
            vm.Generate();
            // Model space also holds the conveyor references, so callers filter or skip them.
            return ((BlockTableRecord)Open(Table[BlockTableRecord.ModelSpace])).Select(id => (Entity)Open(id)).ToArray();
        }

        // X, Y and Z ranges of the one solid in model space
        private static double[] Box(Entity[] ms)
        {
            // Single makes the test fail unless exactly one solid was made; rounding to six places
            // absorbs floating-point noise.
            Extents3d e = ms.OfType<Solid3d>().Single().GeometricExtents;
            return new[] { e.MinPoint.X, e.MaxPoint.X, e.MinPoint.Y, e.MaxPoint.Y, e.MinPoint.Z, e.MaxPoint.Z }.Select(v => Math.Round(v, 6)).ToArray();
        }

        [Fact]
        public void Inputs_Are_Remembered_After_Reload()
        {
            CPMV_ViewModel vm = new CPMV_ViewModel();
            vm.Width = "900";
            vm.Height = "2100";
            vm.Level = "350.5";
            vm.Direction = "Left";
            vm.Selected_Mode = "Block";
            // Reload rereads stored settings, so the new view model sees these values only if the
            // setters saved them.
            Settings.Default.Reload();
            CPMV_ViewModel next = new CPMV_ViewModel();
            Assert.Equal(new[] { "900", "2100", "350.5", "Left", "Block" }, new[] { next.Width, next.Height, next.Level, next.Direction, next.Selected_Mode });
        }

        /// <summary>
        /// Width 800 on a ST-W conveyor at y 500: Right gives the centre 500 - 725 - 400 = -625, so
        /// Y runs -1025 to -225. Z runs from the level 1200 up by the height 2000, whatever the
        /// conveyor's own 300.
        /// </summary>
        [Theory]
        [InlineData("Right", -1025, -225)]
        [InlineData("Left", 1225, 2025)]
        public void Solid_Mode_Sweeps_Beside_The_Conveyor(string direction, double minY, double maxY)
        {
            Straight();
            Assert.Equal(new double[] { 1000, 4000, minY, maxY, 1200, 3200 }, Box(Generate("800", "2000", "1200", direction, "Solid")));
        }

        [Fact]
        public void Block_Mode_Inserts_Shared_Volume_Blocks_With_Designation()
        {
            Straight();
            Straight(y: 9000, designation: "CV-102");
            // Skip(2) drops the two conveyor references, which were added to model space first.
            BlockReference[] volumes = Generate("800", "2000", "1200", "Right", "Block").OfType<BlockReference>().Skip(2).ToArray();

            ObjectId definition = Table["Maintainence_Volume_W800_H2000_R_L3000_B0"];
            Assert.Equal(new[] { definition, definition }, volumes.Select(v => v.BlockTableRecord));
            Assert.Equal(new[] { "CV-101", "CV-102" }, volumes.Select(v => Block_Handler.GetAttribute(v.ObjectId, "REFERENCE_DESIGNATION")));
            Assert.Equal(new Point3d(1000, 500, 1200), volumes[0].Position);
            Solid3d solid = ((BlockTableRecord)Open(definition)).Select(Open).OfType<Solid3d>().Single();
            // Inside the definition the solid is relative to the reference, which sits at the
            // conveyor's X and Y at the level height; -725 - 800 = -1525.
            Assert.Equal(-1525, solid.GeometricExtents.MinPoint.Y, 6);
        }

        [Theory]
        [InlineData("800.5", "1200")]
        [InlineData("800", "")]
        public void Invalid_Input_Leaves_Drawing_Unchanged(string width, string level)
        {
            Straight();
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Entity[] ms = Generate(width, "2000", level, "Right", "Solid");
            // Restores real standard output so later tests don't write into the captured buffer.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            Assert.Contains("Input Not Valid. Program Exited", output.ToString());
            // Only the conveyor reference remains: no solid was added.
            Assert.Single(ms);
        }

        [Theory]
        [InlineData("CB6-3_ST-W-LBSB_3000", 975)]
        [InlineData("CB6-3_BELT_3000", 600)]
        public void Offset_Depends_On_Block_Name(string name, double conveyorOffset)
        {
            Straight(name);
            double[] box = Box(Generate("800", "2000", "1200", "Right", "Solid"));
            // With width 800 to the Right the centre is 500 - offset - 400; for BELT that is -500.
            Assert.Equal(500 - conveyorOffset - 400, (box[2] + box[3]) / 2, 6);
        }

        [Theory]
        [InlineData("CB6-3_DIVERT_R", "Left", 1000, 4000)]
        [InlineData("CB6-3_DIVERT_L", "Right", 1000, 4000)]
        [InlineData("CB6-3_DIVERT_L", "Left", 865, 3000)]
        [InlineData("CB6-3_MERGE_R", "Right", 1000, 3135)]
        public void Divert_And_Merge_Take_The_Longer_Line_Or_Extend_The_Shorter(string name, string direction, double minX, double maxX)
        {
            // Two centre lines, 2000 and 3000 long, on two accepted layers.
            Conveyor(name, At300, "CV-101", Line(CLine, 0, 0, 2000, 0), Line("TELROLOR_BLK_DET_Center lines", 0, 0, 3000, 0));
            // Either the full 3000 span (1000 to 4000) or the 2000 line lengthened by 135, at its
            // start for the divert and at its end for the merge.
            Assert.Equal(new[] { minX, maxX }, Box(Generate("800", "2000", "1200", direction, "Solid")).Take(2));
        }

        [Fact]
        public void Only_Blocks_With_A_Centre_Line_Get_A_Volume()
        {
            Straight();
            Conveyor("CB6-3_SHORT", At300, "CV-102", Line(CLine, 0, 0, 500, 0));
            Conveyor("CB6-3_OTHER_LAYER", At300, "CV-103", Line("0", 0, 0, 3000, 0));
            Entity_Handler.Insert_Entities_In_Ms(new Entity[] { Line(CLine, 0, 0, 3000, 0) }, _db);
            // The short block, the other-layer block and the loose model space line add nothing:
            // the box is the straight conveyor's alone.
            Assert.Equal(new double[] { 1000, 4000, -1025, -225, 1200, 3200 }, Box(Generate("800", "2000", "1200", "Right", "Solid")));
        }

        [Fact]
        public void Centre_Line_With_Z_Becomes_Straight_And_Flat()
        {
            // The middle vertex and the elevation of 100 leave the box as for a straight line from
            // (0,0) to (3000,0).
            Polyline raised = Line(CLine, 0, 0, 1500, 300, 3000, 0);
            raised.Elevation = 100;
            Conveyor("CB6-3_ST-W_RAISED", At300, "CV-101", raised);
            Assert.Equal(new double[] { 1000, 4000, -1025, -225, 1200, 3200 }, Box(Generate("800", "2000", "1200", "Right", "Solid")));
        }

        [Fact]
        public void Sloped_Conveyor_Gets_A_Level_Volume_Turned_With_It()
        {
            // Tilts -0.1 about Y, turns 90 degrees about Z, then moves to (1000, 500, 300), so the
            // line runs along +Y.
            Matrix3d place = Matrix3d.Rotation(-0.1, Vector3d.YAxis, Point3d.Origin)
                .PreMultiplyBy(Matrix3d.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin)).PreMultiplyBy(At300);
            Conveyor("CB6-3_ST-W_3000", place, "CV-101", Line(CLine, 0, 0, 3000, 0));
            // Right of +Y is +X: 1000 + 725 + 400 = 2125 centre; the volume stays level at 1200
            // and keeps the full 3000 length.
            Assert.Equal(new double[] { 1725, 2525, 500, 3500, 1200, 3200 }, Box(Generate("800", "2000", "1200", "Right", "Solid")));
        }

        [Fact]
        public void Volume_Name_Tells_The_Quadrant_Of_The_Line()
        {
            Conveyor("CB6-3_ST-W_DIAGONAL", At300, "CV-101", Line(CLine, 0, 0, 2000, 2000));
            Generate("800", "2000", "1200", "Left", "Block");
            // Length 2000 times the square root of 2 shows as 2828.427, and this diagonal gets the
            // _01 suffix that the straight run's name lacks.
            Assert.True(Table.Has("Maintainence_Volume_W800_H2000_L_L2828.427_B0_01"));
        }
    }
}
