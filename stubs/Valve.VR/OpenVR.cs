// Stand-in for Valve.VR, the VR runtime's C# bindings (not served by NuGet here): no VR runtime
// runs on this machine, so OpenVR.Init always reports an error and returns no system.
using System;

namespace Valve.VR
{
    public enum EVRInitError
    {
        None = 0,
        Init_NoServerForBackgroundApp = 121
    }

    public enum EVRApplicationType
    {
        VRApplication_Background = 3
    }

    public enum ETrackingUniverseOrigin
    {
        TrackingUniverseStanding = 1
    }

    public enum ETrackingResult
    {
        Uninitialized = 1,
        Calibrating_InProgress = 100,
        Calibrating_OutOfRange = 101,
        Running_OK = 200,
        Running_OutOfRange = 201
    }

    public enum ETrackedDeviceClass
    {
        Invalid = 0,
        HMD = 1
    }

    /// <summary>
    /// 3x4 row-major matrix: rotation in m0-m2, m4-m6, m8-m10 and translation in m3, m7, m11.
    /// </summary>
    public struct HmdMatrix34_t
    {
        public float m0, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, m11;
    }

    public struct HmdQuaternion_t
    {
        public double w, x, y, z;
    }

    public struct HmdVector3_t
    {
        public float v0, v1, v2;
    }

    /// <summary>
    /// Pose of one tracked device.
    /// </summary>
    public struct TrackedDevicePose_t
    {
        public HmdMatrix34_t mDeviceToAbsoluteTracking;
    }

    public struct VRControllerState_t
    {
    }

    /// <summary>
    /// The system interface. Nothing stands behind it here: no device is connected.
    /// </summary>
    public class CVRSystem
    {
        public void GetDeviceToAbsoluteTrackingPose(ETrackingUniverseOrigin eOrigin, float fPredictedSecondsToPhotonsFromNow, TrackedDevicePose_t[] pTrackedDevicePoseArray)
        {
        }

        public bool IsTrackedDeviceConnected(uint unDeviceIndex)
        {
            return false;
        }

        public ETrackedDeviceClass GetTrackedDeviceClass(uint unDeviceIndex)
        {
            return ETrackedDeviceClass.Invalid;
        }
    }

    /// <summary>
    /// The chaperone interface. ResetZeroPose does nothing here.
    /// </summary>
    public class CVRChaperone
    {
        public void ResetZeroPose(ETrackingUniverseOrigin eTrackingUniverseOrigin)
        {
        }
    }

    /// <summary>
    /// Entry to the runtime, which never runs here.
    /// </summary>
    public static class OpenVR
    {
        public const string IVRSystem_Version = "IVRSystem_022";
        public const uint k_unMaxTrackedDeviceCount = 64;

        public static CVRChaperone Chaperone { get; } = new CVRChaperone();

        /// <summary>
        /// Sets peError to Init_NoServerForBackgroundApp and returns null: no runtime is running.
        /// </summary>
        public static CVRSystem Init(ref EVRInitError peError, EVRApplicationType eApplicationType)
        {
            peError = EVRInitError.Init_NoServerForBackgroundApp;
            return null;
        }

        /// <summary>
        /// Sets peError to Init_NoServerForBackgroundApp and returns IntPtr.Zero: no runtime is running.
        /// </summary>
        public static IntPtr GetGenericInterface(string pchInterfaceVersion, ref EVRInitError peError)
        {
            peError = EVRInitError.Init_NoServerForBackgroundApp;
            return IntPtr.Zero;
        }

        public static void Shutdown()
        {
        }
    }
}
