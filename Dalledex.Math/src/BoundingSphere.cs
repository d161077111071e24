/*
 * Holds a sphere as a center point and a radius, nothing more.
 */
namespace Dalledex.Math
{
    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;
    }
}
