// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Geometry): points, vectors and 4x4 matrices.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public double X { get; }
        public double Y { get; }
        public Point2d(double x, double y) { X = x; Y = y; }
        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
    }

    public struct Vector2d
    {
        public double X { get; }
        public double Y { get; }
        public Vector2d(double x, double y) { X = x; Y = y; }
        public static Vector2d operator -(Vector2d v) => new Vector2d(-v.X, -v.Y);
    }

    public struct Point3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);
        public Vector3d GetVectorTo(Point3d p) => p - this;
        public double DistanceTo(Point3d p) => GetVectorTo(p).Length;
        public Point3d TransformBy(Matrix3d m) => Origin + m.Apply(GetAsVector(), 1);
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        /// <summary>
        /// Rounds to three decimals here; AutoCAD prints coordinates at full precision.
        /// </summary>
        public override string ToString() => $"({X:0.###},{Y:0.###},{Z:0.###})";
    }

    public struct Vector3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(DotProduct(this));
        public Vector3d GetNormal() => this / Length;
        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public Vector3d TransformBy(Matrix3d m) => m.Apply(this, 0);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator *(Vector3d v, double s) => new Vector3d(v.X * s, v.Y * s, v.Z * s);
        public static Vector3d operator /(Vector3d v, double s) => new Vector3d(v.X / s, v.Y / s, v.Z / s);
    }

    public struct Extents3d
    {
        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
    }

    /// <summary>
    /// Row-major 4x4 matrix acting on column vectors.
    /// </summary>
    public struct Matrix3d
    {
        private readonly double[] _m;
        public Matrix3d(double[] data) { _m = (double[])data.Clone(); }
        public double this[int row, int column] => _m[row * 4 + column];

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        // Turns by angle about the axis through center (Rodrigues).
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d k = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            Matrix3d r = new Matrix3d(new double[]
            {
                t * k.X * k.X + c, t * k.X * k.Y - s * k.Z, t * k.X * k.Z + s * k.Y, 0,
                t * k.X * k.Y + s * k.Z, t * k.Y * k.Y + c, t * k.Y * k.Z - s * k.X, 0,
                t * k.X * k.Z - s * k.Y, t * k.Y * k.Z + s * k.X, t * k.Z * k.Z + c, 0,
                0, 0, 0, 1
            });
            return Displacement(center.GetAsVector() * -1).PreMultiplyBy(r).PreMultiplyBy(Displacement(center.GetAsVector()));
        }

        // left x this: this transform runs first, then left.
        public Matrix3d PreMultiplyBy(Matrix3d left)
        {
            double[] r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += left[i, k] * this[k, j];
            return new Matrix3d(r);
        }

        internal Vector3d Apply(Vector3d v, double w) => new Vector3d(
            this[0, 0] * v.X + this[0, 1] * v.Y + this[0, 2] * v.Z + this[0, 3] * w,
            this[1, 0] * v.X + this[1, 1] * v.Y + this[1, 2] * v.Z + this[1, 3] * w,
            this[2, 0] * v.X + this[2, 1] * v.Y + this[2, 2] * v.Z + this[2, 3] * w);
    }
}
