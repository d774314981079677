// Stand-in for the SharpDX.DirectInput library (not served by NuGet here): there is no DirectInput
// device layer on this machine, so no game controller is ever attached and a Joystick reads a
// zeroed state.
using System;
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
    /// <summary>
    /// Kind of device to enumerate.
    /// </summary>
    public enum DeviceClass
    {
        GameControl = 4
    }

    /// <summary>
    /// Which devices to enumerate.
    /// </summary>
    public enum DeviceEnumerationFlags
    {
        AttachedOnly = 1
    }

    /// <summary>
    /// Describes one device: its instance Guid and product name.
    /// </summary>
    public class DeviceInstance
    {
        public Guid InstanceGuid { get; internal set; }

        public string ProductName { get; internal set; }
    }

    /// <summary>
    /// Entry to the device layer.
    /// </summary>
    public class DirectInput
    {
        /// <summary>
        /// Returns the devices of the class. No device is attached here, so the list is empty.
        /// </summary>
        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            return new List<DeviceInstance>();
        }
    }

    /// <summary>
    /// State of a joystick: six axes, two sliders and 128 buttons.
    /// </summary>
    public class JoystickState
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int RotationX { get; set; }
        public int RotationY { get; set; }
        public int RotationZ { get; set; }
        public int[] Sliders { get; } = new int[2];
        public bool[] Buttons { get; } = new bool[128];
    }

    /// <summary>
    /// A game controller opened by its instance Guid. Without a device behind it, Acquire and Poll
    /// do nothing and GetCurrentState returns a zeroed state.
    /// </summary>
    public class Joystick
    {
        public Joystick(DirectInput directInput, Guid deviceGuid)
        {
            Information = new DeviceInstance { InstanceGuid = deviceGuid, ProductName = string.Empty };
        }

        public DeviceInstance Information { get; }

        public void Acquire()
        {
        }

        public void Poll()
        {
        }

        public JoystickState GetCurrentState()
        {
            return new JoystickState();
        }
    }
}
