namespace Dalledex.Math
{
    /// <summary>
    /// A rotation as a quaternion: X, Y and Z the vector part, W the scalar part.
    /// </summary>
    public struct Quaterniond
    {
        public double X;
        public double Y;
        public double Z;
        public double W;
    }
}
