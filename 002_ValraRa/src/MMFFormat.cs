using System.Runtime.InteropServices;

namespace ValraRa
{
    /// <summary>
    /// The block YawController writes at offset 0 of the shared memory file "YawVRGEFile" for
    /// the motion compensation reader. Blittable, 40 bytes: controlFlag at 0, tracker (yaw, pitch,
    /// roll, battery) at 4, sixDof at 20, rotationHeight 24, rotationForwardHead 28, autoX 32,
    /// autoY 36. A bool takes one byte, padded to the next float.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MMFFormat
    {
        public bool controlFlag;
        public TrackerData tracker;
        public bool sixDof;
        public float rotationHeight;
        public float rotationForwardHead;
        public float autoX;
        public float autoY;
    }
}
