// Stand-in for AutoCAD's .NET API (regions, sweep options and Solid3d): no solid modeller, a swept
// solid keeps the corners of its profile carried along the path, enough to tell where it stands.
using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum SweepOptionsAlignOption { AlignSweepEntityToPath }

    public class SweepOptions
    {
        public SweepOptionsAlignOption Align { get; set; }
    }

    public class SweepOptionsBuilder
    {
        public SweepOptionsAlignOption Align { get; set; }
        public SweepOptions ToSweepOptions() => new SweepOptions { Align = Align };
    }

    public class Region : Entity
    {
        internal override string DxfName => "REGION";
        internal List<Point3d> Corners { get; } = new List<Point3d>();

        // One region for each closed polyline.
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curves)
        {
            DBObjectCollection regions = new DBObjectCollection();
            foreach (Polyline poly in curves.OfType<Polyline>().Where(p => p.Closed))
            {
                Region region = new Region();
                for (int i = 0; i < poly.NumberOfVertices; i++) region.Corners.Add(poly.GetPoint3dAt(i));
                regions.Add(region);
            }
            return regions;
        }
    }

    public class Solid3d : Entity
    {
        internal override string DxfName => "3DSOLID";
        internal List<Point3d> Points { get; } = new List<Point3d>();

        // Each profile corner is measured across the path and up from the path vertex nearest to the
        // profile, then laid across the path at every vertex and arc midpoint.
        public void CreateSweptSolid(Entity sweepEntity, Entity pathEntity, SweepOptions sweepOptions)
        {
            Region profile = (Region)sweepEntity;
            Polyline path = (Polyline)pathEntity;
            Point3d centre = profile.Corners.Aggregate(Point3d.Origin, (a, p) => a + p.GetAsVector() / profile.Corners.Count);
            int home = Enumerable.Range(0, path.NumberOfVertices).OrderBy(i => path.GetPoint3dAt(i).DistanceTo(centre)).First();
            Point3d stand = path.GetPoint3dAt(home);
            Vector3d across = Across(path, home);
            List<double[]> offsets = profile.Corners.Select(c => new[] { (c - stand).DotProduct(across), c.Z - stand.Z }).ToList();

            Points.Clear();
            for (int i = 0; i < path.NumberOfVertices; i++)
            {
                List<Point3d> stations = new List<Point3d> { path.GetPoint3dAt(i) };
                if (i < path.Segments && path.GetBulgeAt(i) != 0) stations.Add(path.GetMidPoint(i));
                for (int s = 0; s < stations.Count; s++)
                    foreach (double[] o in offsets)
                        Points.Add(stations[s] + Across(path, i + s * 0.5) * o[0] + Vector3d.ZAxis * o[1]);
            }
        }

        public override void TransformBy(Matrix3d m)
        {
            for (int i = 0; i < Points.Count; i++) Points[i] = Points[i].TransformBy(m);
        }

        public override Extents3d GeometricExtents => new Extents3d(
            new Point3d(Points.Min(p => p.X), Points.Min(p => p.Y), Points.Min(p => p.Z)),
            new Point3d(Points.Max(p => p.X), Points.Max(p => p.Y), Points.Max(p => p.Z)));

        private static Vector3d Across(Polyline path, double param) =>
            Vector3d.ZAxis.CrossProduct(path.GetFirstDerivative(param)).GetNormal();
    }
}
