using Autodesk.AutoCAD.Geometry;

namespace Matrix_Functions
{
    public static class Matrix_Handler
    {
        /// <summary>
        /// Keeps the origin and the turn about Z: X is laid flat on the XY plane with unit length,
        /// Z is the world Z and Y = Z x X.
        /// </summary>
        public static Matrix3d FlattenMatrixByX(Matrix3d matrix)
        {
            Vector3d x = new Vector3d(matrix[0, 0], matrix[1, 0], 0).GetNormal();
            return new Matrix3d(new double[]
            {
                x.X, -x.Y, 0, matrix[0, 3],
                x.Y, x.X, 0, matrix[1, 3],
                0, 0, 1, matrix[2, 3],
                0, 0, 0, 1
            });
        }
    }
}
