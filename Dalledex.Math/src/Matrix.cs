namespace Dalledex.Math
{
    /// <summary>
    /// A 4x4 matrix indexed M(row)(column) that transforms column vectors: M03, M13 and M23 hold
    /// the translation, and row 3 gives the homogeneous w.
    /// </summary>
    public struct Matrix
    {
        public float M00, M01, M02, M03;
        public float M10, M11, M12, M13;
        public float M20, M21, M22, M23;
        public float M30, M31, M32, M33;

        public Vector3 Translation
        {
            get { return new Vector3(M03, M13, M23); }
        }
    }
}
