/*
 * Tracks a SteamVR headset through OpenVR and publishes its position, and its rotation as degree
 * angles, through bindable properties. Init starts the OpenVR runtime as a background application
 * and launches a worker thread that polls every tracked device's pose while Reading is true;
 * StopReading clears that flag, waits, then shuts OpenVR down. For each connected headset the
 * thread splits its 3x4 device-to-tracking matrix into a translation and a quaternion and converts
 * the quaternion to Euler angles. It then assigns Position and Rotation, so PropertyChanged is
 * raised on that worker thread.
 */
using System;
using System.Linq;
using Valve.VR;
using System.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ValraRa.Extra
{
    public class OpenVRAdapter : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private bool _reading = false;

        /// <summary>
        /// Flag shared with the read thread: the loop in ReadThread runs while it is true, and
        /// setting it false is how StopReading ends that loop.
        /// </summary>
        public bool Reading
        {
            get { return _reading; }
            set
            {
                _reading = value;
                OnPropertyChanged();
            }
        }

        private CVRSystem system;
        private Thread VRThread;

        private Vector3 _position = new Vector3();
        private Vector3 _rotation = new Vector3();


        private TrackedDevicePose_t[] trackedDevicePoses;
        private TrackedDevicePose_t TrackedDevicePose;
        private VRControllerState_t controllerState;

        public Vector3 Position
        {
            get { return _position; }
            set
            {
                _position = value;
                OnPropertyChanged();
            }
        }


        public Vector3 Rotation
        {
            get { return _rotation; }
            set
            {
                _rotation = value;
                OnPropertyChanged();
            }
        }

        public void StopReading()
        {
            Reading = false;
            // The one-second pause gives the read loop time to see Reading as false and leave
            // before the runtime is shut down.
            Thread.Sleep(1000);
            OpenVR.Shutdown();

        }
        string GetDeviceState(ETrackingResult eTrackingResult)
        {
            switch (eTrackingResult)
            {
                case ETrackingResult.Uninitialized:
                    return "Uninitialized";
                case ETrackingResult.Calibrating_InProgress:
                    return "Calibrating_InProgress";
                case ETrackingResult.Calibrating_OutOfRange:
                    return "Calibrating_OutOfRange";
                case ETrackingResult.Running_OK:
                    return "Running_OK";
                case ETrackingResult.Running_OutOfRange:
                    return "Running_OutOfRange";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Converts the rotation part of a row-major 3x4 matrix to a quaternion. Each component's
        /// magnitude comes from the diagonal m0, m5, m10, clamped at zero against rounding, and x,
        /// y, z take their signs from off-diagonal differences. For the identity matrix, w =
        /// sqrt(1+3)/2 = 1 and x = y = z = 0.
        /// </summary>
        private HmdQuaternion_t GetRotation(HmdMatrix34_t matrix)
        {
            HmdQuaternion_t q = new HmdQuaternion_t();

            q.w = Math.Sqrt(Math.Max(0, 1 + matrix.m0 + matrix.m5 + matrix.m10)) / 2;
            q.x = Math.Sqrt(Math.Max(0, 1 + matrix.m0 - matrix.m5 - matrix.m10)) / 2;
            q.y = Math.Sqrt(Math.Max(0, 1 - matrix.m0 + matrix.m5 - matrix.m10)) / 2;
            q.z = Math.Sqrt(Math.Max(0, 1 - matrix.m0 - matrix.m5 + matrix.m10)) / 2;
            q.x = Copysign(q.x, matrix.m9 - matrix.m6);
            q.y = Copysign(q.y, matrix.m2 - matrix.m8);
            q.z = Copysign(q.z, matrix.m4 - matrix.m1);
            return q;
        }

        /// <summary>
        /// Returns the magnitude of x with the sign of y; a y of 0 counts as positive.
        /// </summary>
        private double Copysign(double x, double y)
        {
            return Math.Abs(x) * (y < 0 ? -1 : 1);
        }

        /// <summary>
        /// The translation is the last column of the 3x4 matrix: m3, m7 and m11.
        /// </summary>
        private HmdVector3_t GetPosition(HmdMatrix34_t matrix)
        {
            HmdVector3_t vector = new HmdVector3_t();

            vector.v0 = matrix.m3;
            vector.v1 = matrix.m7;
            vector.v2 = matrix.m11;

            return vector;
        }

        /// <summary>
        /// Roll is stored in Z and yaw in X. All three angles are multiplied by 57.295, roughly
        /// 180/pi, so a pitch of pi/2 becomes about 90 degrees.
        /// </summary>
        public static Vector3 ToEulerAngles(HmdQuaternion_t q)
        {

            Vector3 angles = new Vector3();

            // roll (x-axis rotation)
            double sinr_cosp = 2 * (q.w * q.x + q.y * q.z);
            double cosr_cosp = 1 - 2 * (q.x * q.x + q.y * q.y);
            angles.Z = Math.Atan2(sinr_cosp, cosr_cosp);

            // pitch (y-axis rotation)
            double sinp = 2 * (q.w * q.y - q.z * q.x);
            // Rounding can push sinp slightly past 1, where Asin would return NaN, so pitch is
            // pinned to plus or minus 90 degrees.
            if (Math.Abs(sinp) >= 1)
                angles.Y = Math.CopySign(Math.PI / 2, sinp); // use 90 degrees if out of range
            else
                angles.Y = Math.Asin(sinp);

            // yaw (z-axis rotation)
            double siny_cosp = 2 * (q.w * q.z + q.x * q.y);
            double cosy_cosp = 1 - 2 * (q.y * q.y + q.z * q.z);
            angles.X = Math.Atan2(siny_cosp, cosy_cosp);

            angles.X *= 57.295;
            angles.Y *= 57.295;
            angles.Z *= 57.295;

            return angles;
        }

        public void ResetView()
        {
            // Uses the standing tracking universe, the same one ReadThread reads poses in.
            OpenVR.Chaperone.ResetZeroPose(ETrackingUniverseOrigin.TrackingUniverseStanding);
        }

        /// <summary>
        /// Returns false if the runtime cannot start and throws if the IVRSystem interface is
        /// unavailable. Reading is set true before the thread starts; otherwise the loop would exit
        /// at once.
        /// </summary>
        public bool Init()
        {
            EVRInitError initError = EVRInitError.None;

            system = OpenVR.Init(ref initError, EVRApplicationType.VRApplication_Background);

            if (initError != EVRInitError.None)
                return false;

            var interfaceError = EVRInitError.None;

            OpenVR.GetGenericInterface(OpenVR.IVRSystem_Version, ref interfaceError);
            if (interfaceError != EVRInitError.None) throw new Exception();

            trackedDevicePoses = new TrackedDevicePose_t[OpenVR.k_unMaxTrackedDeviceCount];
            TrackedDevicePose = new TrackedDevicePose_t();
            controllerState = new VRControllerState_t();

            Reading = true;

            VRThread = new Thread(ReadThread);

            VRThread.Start();

            return true;
        }

        private void ReadThread()
        {
            try
            {
                while (Reading)
                {
                    // A prediction time of 0 asks for the current pose rather than a predicted
                    // one.
                    system.GetDeviceToAbsoluteTrackingPose(ETrackingUniverseOrigin.TrackingUniverseStanding, 0,
                        trackedDevicePoses);

                    for (uint i = 0; i < OpenVR.k_unMaxTrackedDeviceCount; i++)
                    {
                        if (!system.IsTrackedDeviceConnected(i))
                            continue;

                        HmdVector3_t pos;
                        HmdQuaternion_t quat;

                        var deviceClass = system.GetTrackedDeviceClass(i);
                        // Only the headset class updates the properties; other connected device
                        // classes fall through.
                        switch (deviceClass)
                        {
                            case ETrackedDeviceClass.HMD:

                                pos = GetPosition(
                                    trackedDevicePoses[i].mDeviceToAbsoluteTracking);
                                quat = GetRotation(
                                    trackedDevicePoses[i].mDeviceToAbsoluteTracking);


                                Position = new Vector3(pos.v0, pos.v1, pos.v2);
                                Rotation = ToEulerAngles(quat);

                                break;
                        }

                        // The 10 ms pause follows each connected device, so a pass over three
                        // connected devices sleeps about 30 ms.
                        Thread.Sleep(10);
                    }
                }
            }
            catch (AccessViolationException)
            {
            }
        }
    }
}
