// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices.Polyline): 2D vertices with
// bulges in the plane of Normal (arbitrary-axis rule) at Elevation; vertex i is parameter i.
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class Polyline : Entity
    {
        private readonly List<Point2d> _points = new List<Point2d>();
        private readonly List<double> _bulges = new List<double>();
        private Vector3d _normal = Vector3d.ZAxis;
        internal override string DxfName => "LWPOLYLINE";
        public bool Closed { get; set; }
        public double Elevation { get; set; }
        public int NumberOfVertices => Read(_points).Count;
        public Vector3d Normal { get => _normal; set => _normal = value.GetNormal(); }

        public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth)
        {
            _points.Insert(index, point);
            _bulges.Insert(index, bulge);
        }

        public Point2d GetPoint2dAt(int index) => Read(_points)[index];
        public double GetBulgeAt(int index) => Read(_bulges)[index];
        public void SetBulgeAt(int index, double bulge) => _bulges[index] = bulge;
        public Point3d GetPoint3dAt(int index) => ToWorld(Read(_points)[index]);

        // A copy outside the database
        public object Clone()
        {
            Polyline copy = new Polyline { Closed = Closed, Normal = Normal, Elevation = Elevation, Layer = Layer };
            copy._points.AddRange(_points);
            copy._bulges.AddRange(_bulges);
            return copy;
        }

        public double Length
        {
            get
            {
                double length = 0;
                for (int i = 0; i < Segments; i++)
                {
                    double chord = Chord(i).Length, angle = 4 * Math.Atan(_bulges[i]);
                    length += angle == 0 ? chord : chord * angle / (2 * Math.Sin(angle / 2));
                }
                return length;
            }
        }

        public double GetParameterAtPoint(Point3d point)
        {
            for (int i = 0; i < NumberOfVertices; i++)
                if (GetPoint3dAt(i).DistanceTo(point) < 1e-6) return i;
            throw new ArgumentException("Point is not a vertex of the polyline");
        }

        public Vector3d GetFirstDerivative(double param)
        {
            int i = Math.Min((int)param, Segments - 1);
            Vector3d t = Tangent(i, param - i);
            return XAxis * t.X + YAxis * t.Y;
        }

        // Moves the vertices in space; the plane follows the transformed normal.
        public override void TransformBy(Matrix3d m)
        {
            List<Point3d> world = new List<Point3d>();
            for (int i = 0; i < NumberOfVertices; i++) world.Add(GetPoint3dAt(i).TransformBy(m));
            Normal = Normal.TransformBy(m);
            for (int i = 0; i < world.Count; i++)
                _points[i] = new Point2d(world[i].GetAsVector().DotProduct(XAxis), world[i].GetAsVector().DotProduct(YAxis));
            if (world.Count > 0) Elevation = world[0].GetAsVector().DotProduct(Normal);
        }

        // One curve offset by distance, right of the direction of travel for a positive distance,
        // with the same bulges; neighbouring segments meet at each vertex.
        public DBObjectCollection GetOffsetCurves(double distance)
        {
            Polyline offset = new Polyline { Normal = Normal, Elevation = Elevation, Layer = Layer };
            for (int i = 0; i < NumberOfVertices; i++)
            {
                Vector3d outward = Right(Tangent(Math.Min(i, Segments - 1), i < Segments ? 0 : 1));
                Vector3d inward = i > 0 ? Right(Tangent(i - 1, 1)) : outward;
                Vector3d miter = (inward + outward).GetNormal();
                Vector3d shift = miter * (distance / miter.DotProduct(outward));
                offset.AddVertexAt(i, _points[i] + new Vector2d(shift.X, shift.Y), _bulges[i], 0, 0);
            }
            return new DBObjectCollection { offset };
        }

        internal int Segments => Closed ? NumberOfVertices : NumberOfVertices - 1;

        // The arc midpoint of segment i: the sagitta is bulge x half the chord.
        internal Point3d GetMidPoint(int i)
        {
            Vector3d chord = Chord(i);
            Vector3d sagitta = Right(chord) * (_bulges[i] * chord.Length / 2);
            Point2d start = _points[i];
            return ToWorld(start + new Vector2d(chord.X / 2 + sagitta.X, chord.Y / 2 + sagitta.Y));
        }

        // Arbitrary-axis rule: the plane's X and Y axes in world coordinates.
        private Vector3d XAxis => (Math.Abs(Normal.X) < 1.0 / 64 && Math.Abs(Normal.Y) < 1.0 / 64
            ? Vector3d.YAxis : Vector3d.ZAxis).CrossProduct(Normal).GetNormal();
        private Vector3d YAxis => Normal.CrossProduct(XAxis).GetNormal();

        private Point3d ToWorld(Point2d p) => Point3d.Origin + XAxis * p.X + YAxis * p.Y + Normal * Elevation;

        private Vector3d Chord(int i)
        {
            Point2d a = _points[i], b = _points[(i + 1) % NumberOfVertices];
            return new Vector3d(b.X - a.X, b.Y - a.Y, 0);
        }

        // Direction of segment i at fraction t, in plane coordinates: an arc turns the chord by
        // half its angle at each end.
        private Vector3d Tangent(int i, double t)
        {
            double angle = 4 * Math.Atan(_bulges[i]);
            return Chord(i).TransformBy(Matrix3d.Rotation((t - 0.5) * angle, Vector3d.ZAxis, Point3d.Origin));
        }

        private static Vector3d Right(Vector3d v) => v.CrossProduct(Vector3d.ZAxis).GetNormal();
    }
}
