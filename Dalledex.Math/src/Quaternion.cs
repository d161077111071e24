namespace Dalledex.Math
{
    /// <summary>
    /// A rotation as a quaternion: X, Y and Z the vector part, W the scalar part.
    /// </summary>
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;
    }
}
