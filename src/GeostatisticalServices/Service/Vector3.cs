/*
 * A minimal three-component double vector with subtraction, dot product and cross product.
 * PointinTriangle uses it with z = 0 for its barycentric test in the XY plane.
 */
namespace GeostatisticalServices.Service
{
    // 简化版3维矢量类型
    public struct Vector3
    {
        private double x;
        public Vector3(double fx, double fy, double fz)
        {
            x = fx;
            y = fy;
            z = fz;
        }
        public Vector3(Vector3 rhs)
        {
            x = rhs.x;
            y = rhs.y;
            z = rhs.z;
        }
        public static Vector3 operator-(Vector3 v1,Vector3 v2)
        {
            // 做临时备份，按值复制
            Vector3 v = new Vector3(v1);
            // Subtracts component by component from the copy of v1, so the operands keep their
            // values.
            v.x -= v2.x;
            v.y -= v2.y;
            v.z -= v2.z;
            return v;
        }
        // Dot Product
        public double Dot(Vector3 v)
        {
            return x * v.x + y * v.y + z * v.z;
        }
        // Cross Product
        public Vector3 Cross(Vector3 v)
        {
            // Right-handed cross product: (1,0,0) × (0,1,0) = (0,0,1).
            return new Vector3(
                y * v.z - z * v.y,
                z * v.x - x * v.z,
                x * v.y - y * v.x);
        }
        private double y;
        private double z;
    }
}
