/*
 * Per-point attribute values; WritePlyFile maps each one to its own color.
 */
namespace LaserScanLib
{
    public enum ScanPointAttribute
    {
        CAM_1,
        CAM_1_END,
        CAM_2,
        CAM_2_END,
        CAM_BOTH,
        CAM_X,
        CAM_Y
    }
}
