namespace GeometryLib
{
    /// <summary>
    /// A plain 3D point, the companion of <see cref="Vector"/>.
    /// </summary>
    public class Point
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
