/*
 * Plain mutable triple of single-precision x, y and z values for points and contours.
 */
namespace LaserScanLib.Util
{
    public struct float3
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
