/*
 * Builds maintenance volumes beside selected conveyor blocks, from a command that opens the input
 * window modally. For each selected block reference the model reads its transform, picks a
 * center-line polyline from inside the block definition by block name and side, offsets it
 * sideways, and sweeps a width-by-height rectangle along it. The solid is built in definition
 * space, then placed with the conveyor's transform shifted to the requested level. It goes in
 * either as a new block reference carrying the conveyor's reference attribute or as a loose solid
 * added to model space after the loop.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.BoundaryRepresentation;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;
using CPMV.Properties;
using System;
using Block_Functions;
using Entity_Functions;
using Matrix_Functions;
using User_Functions;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace CPMV
{
    public class Commands
    {
        [CommandMethod("CPMV")]
        public void cmdCPMV()
        {
            CPMV_ViewModel vm = new CPMV_ViewModel();
            CPMV_View view = new CPMV_View(vm);

            view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Application.ShowModalWindow(Application.MainWindow.Handle, view);
        }
    }
    static class CPMV_Model
    {
        public static void GenerateMVolume(int width, int height, double level, bool isLeft, bool asBlock)
        {
            Database database = HostApplicationServices.WorkingDatabase;
            ObjectId[] conveyorIds;
            // Select Conveyor
            bool status = User_Handler.TrySelectEntities("Please Select Conveyors : ", out conveyorIds);
            // A cancelled or empty selection ends the command without drawing anything.
            if (!status || conveyorIds == null || conveyorIds.Count() == 0) return;

            List<Entity> solids = new List<Entity>();

            foreach (ObjectId id in conveyorIds)
            {
                try
                {
                    // Make Sure the Entity is VALID
                    if (id.ObjectClass.DxfName != "INSERT") continue;
                    // Get Transformation Matrix
                    Matrix3d? matrix = Block_Handler.GetTransformationMatrix(id);
                    // An entity whose transform can't be read is skipped and adds nothing.
                    if (!matrix.HasValue) continue;
                    // The flattened transform is pre-multiplied by a Z shift of level minus the
                    // insertion Z, so an insertion at Z 2500 with level 3000 ends up 500 higher.
                    matrix = Matrix_Handler.FlattenMatrixByX(matrix.Value);
                    // Get Insertion Point
                    Point3d? insertionPoint = Block_Handler.GetBlockPosition(id); // Insertion Point
                    // Set Z to Level
                    Matrix3d displacement = Matrix3d.Displacement(new Vector3d(0,0, level - insertionPoint.Value.Z));
                    // Transform Matrix to Multi-Volume Position
                    Matrix3d mat = matrix.Value.PreMultiplyBy(displacement);
                    // Find Appropriate Center Lines
                    List<Polyline> centerLines = FindCenterLines(id);
                    // Select Center Line
                    Polyline centerLine = SelectCenterLine(centerLines, id, isLeft);
                    if (centerLine == null) continue;
                    // Find Offset
                    double offset = FindOffSet(id, isLeft, width);
                    // Generate Sweeping Curve
                    Polyline flatCurve = GenerateSweepingCurve(centerLine, offset);
                    // Generate Sweeping Profile
                    Polyline sweepingProfile = GenerateSweepingProfile(width, height, flatCurve);
                    // Generate Solid
                    Entity solid = GenerateSweepingSolid(sweepingProfile, flatCurve);

                    // Block mode inserts each volume right away inside the loop, while solid mode
                    // only collects solids for the single insertion after it.
                    if (asBlock)
                    {
                        // Volume Name
                        string volumeName = GetVolumeName(width,height,isLeft, flatCurve);
                        // Create Sweeping Solid as Block
                        ObjectId sweepingBlockRecordId = Block_Handler.CreateBlockTableRecord(database, volumeName, new Entity[] { solid });
                        // Add Reference Attribute
                        string attName = "REFERENCE_DESIGNATION";
                        // The new block's attribute definition uses this text; the value is then
                        // copied from the conveyor's attribute of the same name.
                        string attTextStr = "TELROLOR_BLK_ATT_REFERENCE_DESIGNATION";
                        Block_Handler.AddAttributeFromBlockRec(sweepingBlockRecordId, attName, attTextStr);
                        // Insert Block Reference
                        ObjectId newBlockReferenceId = Block_Handler.InsertBlockReference(sweepingBlockRecordId, mat);
                        // Set Attributes
                        Attribute_Handler.SetAttribute(newBlockReferenceId, attName, Block_Handler.GetAttribute(id, attName));
                    }
                    else
                    {
                        // The solid was swept in block-definition coordinates, so it takes the
                        // same placement a block reference would.
                        solid.TransformBy(mat);
                        solids.Add(solid);
                    }

                } catch (System.Exception e)
                {
                    // One failing conveyor is reported and the loop moves on to the rest.
                    User_Handler.WriteLine(e.Message);
                }
            }

            Entity_Handler.Insert_Entities_In_Ms(solids.ToArray(), HostApplicationServices.WorkingDatabase);
        }

        /// <summary>
        /// Flattens the center line, then offsets it by the signed distance, flipping the sign when
        /// the start vertex lies farther from the origin than the end. For a start at distance 5000
        /// and an end at 1000, an offset of 1100 becomes -1100. Only the first offset curve is
        /// used.
        /// </summary>
        private static Polyline GenerateSweepingCurve(Polyline centerLine, double offset)
        {
            Point3d start = centerLine.GetPoint3dAt(0);
            Point3d end = centerLine.GetPoint3dAt(centerLine.NumberOfVertices - 1);
            bool checkDirection = start.GetAsVector().Length > end.GetAsVector().Length;

            Polyline flatCurve = FindFlattenedPolyline(centerLine);
            offset = checkDirection ? -offset : offset;
            Polyline offsetPoly = flatCurve.GetOffsetCurves(offset)[0] as Polyline;
            return offsetPoly;
        }

        /// <summary>
        /// Volumes with equal width, height, side, length rounded to three decimals, summed bulges
        /// (each rounded to two) and direction quadrant get equal names. The quadrant suffix stays
        /// empty when the start-to-end vector lies on an axis. For example, width 1000, height
        /// 2000, left side, length 3500.1234, bulges 0 and 0.414 and a (+,+) vector give
        /// Maintainence_Volume_W1000_H2000_L_L3500.123_B0.41_01.
        /// </summary>
        private static string GetVolumeName(int width, int height, bool isLeft, Polyline sweepingCurve)
        {
            string side = isLeft ? "L" : "R";
            double length = Math.Round(sweepingCurve.Length,3);
            double bulge = 0;
            for (int i = 0; i < sweepingCurve.NumberOfVertices; i++)
            {
                bulge += Math.Round(sweepingCurve.GetBulgeAt(i), 2);
            }
            Vector3d direction = sweepingCurve.GetPoint3dAt(0).GetVectorTo(sweepingCurve.GetPoint3dAt(sweepingCurve.NumberOfVertices - 1));
            string dirText = "";
            if (direction.X > 0 && direction.Y > 0) dirText = "_01";
            else if (direction.X < 0 && direction.Y > 0) dirText = "_02";
            else if (direction.X < 0 && direction.Y < 0) dirText = "_03";
            else if (direction.X > 0 && direction.Y < 0) dirText = "_04";
            string volumeName = $"Maintainence_Volume_W{width}_H{height}_{side}_L{length}_B{bulge}{dirText}";
            return volumeName;
        }

        /// <summary>
        /// Turns the closed profile into a temporary region and sweeps it along the curve with the
        /// profile aligned to the path. Any failure writes a message, disposes the unfinished solid
        /// and returns null.
        /// </summary>
        private static Solid3d GenerateSweepingSolid(Polyline profile, Polyline sweepingCurve)
        {
            Solid3d solid = new Solid3d();
            try
            {
                SweepOptionsBuilder sob = new SweepOptionsBuilder();
                sob.Align = SweepOptionsAlignOption.AlignSweepEntityToPath;
                solid.SetDatabaseDefaults();
                using (DBObjectCollection regions = Region.CreateFromCurves(new DBObjectCollection() { profile }))
                using (Region region = regions[0] as Region)
                    solid.CreateSweptSolid(region, sweepingCurve, sob.ToSweepOptions());
            }catch
            {
                User_Handler.WriteLine("Create Sweeping Solid Faild");
                solid.Dispose();
                return null;
            }

            return solid;
        }

        /// <summary>
        /// Draws a width-by-height rectangle with its bottom edge centred on the origin; width 1000
        /// and height 2000 give corners (-500,0), (500,0), (500,2000) and (-500,2000). Setting the
        /// normal to the curve's tangent at its last vertex stands the rectangle across the path,
        /// and the move to that vertex's X and Y puts it at the curve's end. Because width / 2 is
        /// integer division, width 1001 puts the corners at -500 and 501.
        /// </summary>
        private static Polyline GenerateSweepingProfile(int width, int height, Polyline sweepingCurve)
        {
            Point3d end = sweepingCurve.GetPoint3dAt(sweepingCurve.NumberOfVertices - 1); // Last Point of Curve to Determine Direction

            double param = sweepingCurve.GetParameterAtPoint(end);
            Vector3d normal = sweepingCurve.GetFirstDerivative(param);
            Vector3d displacement = new Vector3d(end.X, end.Y, 0);
            // Create Profile
            Polyline poly = new Polyline();
            Point2d p1 = new Point2d(-width / 2, 0);
            Point2d p2 = p1 + new Vector2d(width, 0);
            Point2d p3 = p2 + new Vector2d(0, height);
            Point2d p4 = p3 + new Vector2d(-width, 0);

            poly.AddVertexAt(0, p1, 0, 0, 0);
            poly.AddVertexAt(1, p2, 0, 0, 0);
            poly.AddVertexAt(2, p3, 0, 0, 0);
            poly.AddVertexAt(3, p4, 0, 0, 0);
            poly.Closed = true;
            poly.Normal = normal;
            poly.TransformBy(Matrix3d.Displacement(displacement));

            return poly;
        }

        /// <summary>
        /// Returns the signed distance from center line to volume center: a base distance chosen by
        /// block-name prefix plus half the width, negated for the left side. The longer prefix is
        /// tested first because any name with it also matches the shorter one. For example, an
        /// unmatched name with width 1000 gives 600 + 500 = 1100, or -1100 on the left.
        /// </summary>
        private static double FindOffSet(ObjectId id,bool isLeft, int width)
        {
            string name = Block_Handler.GetBlockName(id, true);
            int conveyorOffset = 600;
            if (name.StartsWith("CB6-3_ST-W-LBSB")) conveyorOffset = 975;
            else if (name.StartsWith("CB6-3_ST-W")) conveyorOffset = 725;
            int offset = conveyorOffset + width/2;
            return isLeft ? -offset : offset;
        }

        /// <summary>
        /// Returns the polyline itself when every vertex has zero Z. Otherwise it returns a new
        /// straight two-vertex polyline from the first to the last vertex in XY, dropping middle
        /// vertices and arcs.
        /// </summary>
        private static Polyline FindFlattenedPolyline(Polyline poly)
        {
            bool notFlat = false;
            for (int i = 0; i < poly.NumberOfVertices; i++)
                if (Math.Abs(poly.GetPoint3dAt(i).Z) > double.Epsilon) { notFlat = true; break; }
            if (!notFlat) return poly;

            Point3d start = poly.GetPoint3dAt(0);
            Point3d end = poly.GetPoint3dAt(poly.NumberOfVertices - 1);
            Polyline flattedPoly = new Polyline();
            flattedPoly.SetDatabaseDefaults();
            flattedPoly.AddVertexAt(0, new Point2d(start.X, start.Y), 0, 0, 0);
            flattedPoly.AddVertexAt(1, new Point2d(end.X, end.Y), 0, 0, 0);

            return flattedPoly;
        }

        /// <summary>
        /// For a divert or merge block on the side opposite its _L or _R suffix, the longest line
        /// is taken: ordering by 1 / Length puts the largest first, and lengths are at least 600,
        /// so there is no division by zero. Otherwise the shortest line is extended by 135 along X,
        /// backwards at the start for diverts and forwards at the end for merges. Any other block
        /// takes the first line found.
        /// </summary>
        private static Polyline SelectCenterLine(List<Polyline> polys, ObjectId id, bool isLeft)
        {
            if (polys.Count == 0) return null;
            string name = Block_Handler.GetBlockName(id,true);
            if (name.StartsWith("CB6-3_DIVERT") || name.StartsWith("CB6-3_MERGE")) // DIVERT or MERGE
            {
                if (isLeft && name.EndsWith("_R")) return polys.OrderBy(x => 1 / x.Length).FirstOrDefault(); // Left Side of Right Divert Choose the Longer
                else if (!isLeft && name.EndsWith("_L")) return polys.OrderBy(x => 1 / x.Length).FirstOrDefault(); // Right Side of Left Divert Choose the Longer
                else // Extend
                {
                    Vector2d extendingVector = new Vector2d(135,0);
                    Polyline centerLine = polys.OrderBy(x => x.Length).FirstOrDefault();
                    if (name.StartsWith("CB6-3_DIVERT"))
                    {
                        centerLine = ExtendPolylineAtStart(centerLine,-extendingVector);
                    }
                    else
                    {
                        centerLine = ExtendPolylineAtEnd(centerLine,extendingVector);
                    }
                    return centerLine;
                }
            }
            return polys.FirstOrDefault(); // If not merge and divert select the first
        }

        /// <summary>
        /// Collects copies of the definition's polylines that lie on one of two layers and are at
        /// least 600 long, in definition coordinates. Any error ends the scan and returns what was
        /// gathered so far. An entity that isn't a block reference gives null.
        /// </summary>
        private static List<Polyline> FindCenterLines(ObjectId id)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            List<Polyline> centerLinesFound = new List<Polyline>();
            HashSet<string> acceptableLayerNames = new HashSet<String>() { "TELROLOR_BLK_DET_C-LINE", "TELROLOR_BLK_DET_Center lines" };

            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // Block Reference Object
                    BlockReference br = transaction.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (br == null) return null;
                    // Block Table Record
                    BlockTableRecord btr = transaction.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    // Find Center Lines
                    foreach (ObjectId innerId in btr)
                    {
                        Polyline poly = transaction.GetObject(innerId, OpenMode.ForRead) as Polyline;
                        if (poly == null) continue;
                        if (!acceptableLayerNames.Contains(poly.Layer)) continue;
                        if (poly.Length < 600) continue;
                        // A copy outside the database, still readable once the transaction ends
                        centerLinesFound.Add(poly.Clone() as Polyline);
                    }
                }
                catch { }
                finally  { transaction.Commit(); }
            }
            return centerLinesFound; 
        }

        /// <summary>
        /// Rebuilds the polyline with all old points and bulges plus one vertex after the last,
        /// offset by the vector. The last bulge is zeroed so the added segment is straight; a last
        /// vertex at (1000,0) with vector (135,0) adds (1135,0).
        /// </summary>
        private static Polyline ExtendPolylineAtEnd(Polyline poly, Vector2d extendingVector)
        {
            int oldNVertices = poly.NumberOfVertices;
            List<Point2d> oldPoints = new List<Point2d>();
            List<double> oldBulges = new List<double>();

            for (int i = 0; i < oldNVertices; i++) // Read from old polyline
            {
                oldPoints.Add(poly.GetPoint2dAt(i));
                oldBulges.Add(poly.GetBulgeAt(i));
            }

            // Create new polyline
            poly = new Polyline();
            for (int i = 0; i < oldNVertices; i++) poly.AddVertexAt(i, oldPoints[i],oldBulges[i], 0, 0);
            // Add new point and override the last bulge to be straight line
            poly.SetBulgeAt(oldNVertices-1,0);
            poly.AddVertexAt(oldNVertices,oldPoints[oldPoints.Count-1] + extendingVector, 0, 0,0);

            return poly;
        }

        /// <summary>
        /// Rebuilds the polyline with a new first vertex at the old first point plus the vector,
        /// with zero bulge so the added segment is straight. Each old vertex moves up one index
        /// with its bulge; a first vertex at (0,0) with vector (-135,0) gives a new start at
        /// (-135,0).
        /// </summary>
        private static Polyline ExtendPolylineAtStart(Polyline poly, Vector2d extendingVector)
        {
            int oldNVertices = poly.NumberOfVertices;
            List<Point2d> oldPoints = new List<Point2d>();
            List<double> oldBulges = new List<double>();

            for (int i = 0; i < oldNVertices; i++) // Read from old polyline
            {
                oldPoints.Add(poly.GetPoint2dAt(i));
                oldBulges.Add(poly.GetBulgeAt(i));
            }

            // Create new polyline
            poly = new Polyline();
            // Add new point and make it the first vertice
            poly.AddVertexAt(0, oldPoints[0] + extendingVector, 0, 0,0);
            //  Add everything else
            for (int i = 0; i < oldPoints.Count; i++) poly.AddVertexAt(i+1,oldPoints[i], oldBulges[i], 0, 0);
            

            return poly;
        }


    }
}
