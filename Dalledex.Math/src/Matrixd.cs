namespace Dalledex.Math
{
    /// <summary>
    /// A 4x4 matrix of doubles indexed M(row)(column) that transforms column vectors: M03, M13 and M23 hold
    /// the translation, and row 3 gives the homogeneous w.
    /// </summary>
    public struct Matrixd
    {
        public double M00, M01, M02, M03;
        public double M10, M11, M12, M13;
        public double M20, M21, M22, M23;
        public double M30, M31, M32, M33;
    }
}
