using Newtonsoft.Json;
using SharpDX;
using SharpDX.DirectInput;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using ValraRa.Extra;

namespace ValraRa.Base
{
    /// <summary>
    /// Reads the attached DirectInput game controllers and holds the USB components that map their
    /// inputs to outputs. A background thread polls every controller at Settings.UsbFrequency Hz
    /// into JoystickView.Values, in GetInputData() order: axes and sliders from -1 to 1, buttons 0
    /// or 1. Enabled and Components are saved together in usb.json under APPDATA_PATH.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class USBManager : INotifyPropertyChanged
    {
        private const int BUTTON_COUNT = 32;

        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        public static USBManager Instance { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private readonly DirectInput directInput = new DirectInput();

        /// <summary>
        /// Type names are kept, so the USB conditions and maths load as their own types.
        /// </summary>
        [JsonProperty]
        public ObservableCollection<USBComponent> Components { get; private set; } = new ObservableCollection<USBComponent>();

        private bool enabled;
        /// <summary>
        /// When off, ProfileManager skips the USB components.
        /// </summary>
        [JsonProperty]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; OnPropertyChanged(); }
        }

        private Dictionary<Guid, JoystickView> controllers = new Dictionary<Guid, JoystickView>();
        /// <summary>
        /// The attached controllers by instance Guid. A refresh assigns a new dictionary, so the
        /// polling thread never sees one being changed.
        /// </summary>
        public Dictionary<Guid, JoystickView> Controllers
        {
            get { return controllers; }
            private set { controllers = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// GetInputData() and a last "Constant" entry.
        /// </summary>
        public string[] InputNames { get; } = GetInputData().Append("Constant").ToArray();

        private bool virtualHereNeeded;
        /// <summary>
        /// Set when the seat shares its USB devices through VirtualHere. Setting it true looks for
        /// controllers again.
        /// </summary>
        public bool VirtualHereNeeded
        {
            get { return virtualHereNeeded; }
            set
            {
                virtualHereNeeded = value;
                if (value) FindControllers();
            }
        }

        public USBManager()
        {
            Instance = this;
            Load();
            FindControllers();

            Thread pollThread = new Thread(Poll);
            pollThread.Name = "USB polling thread";
            pollThread.IsBackground = true;
            pollThread.Start();
        }

        #region Public Methods

        /// <summary>
        /// Names of a controller's inputs; the index of a name is the index in JoystickView.Values.
        /// </summary>
        public static string[] GetInputData()
        {
            return new[] { "X", "Y", "Z", "RotationX", "RotationY", "RotationZ", "Slider0", "Slider1" }
                .Concat(Enumerable.Range(0, BUTTON_COUNT).Select(i => $"Button{i}")).ToArray();
        }

        /// <summary>
        /// The last polled value, or 0 when the controller or the index is unknown (the Constant
        /// index included).
        /// </summary>
        public float GetInputValue(Guid guid, int index)
        {
            if (Controllers.TryGetValue(guid, out JoystickView joystick))
            {
                float[] values = joystick.Values;
                if (index >= 0 && index < values.Length) return values[index];
            }
            return 0;
        }

        /// <summary>
        /// Writes Enabled and Components to usb.json.
        /// </summary>
        public void Save()
        {
            File.WriteAllText(Program.APPDATA_PATH + "/usb.json", JsonConvert.SerializeObject(this, jsonSettings));
        }

        #endregion

        /// <summary>
        /// A missing file leaves the defaults; a bad one is logged and leaves no components.
        /// </summary>
        private void Load()
        {
            string path = Program.APPDATA_PATH + "/usb.json";
            if (!File.Exists(path)) return;
            try
            {
                JsonConvert.PopulateObject(File.ReadAllText(path), this, jsonSettings);
            }
            catch (Exception e)
            {
                Debug.WriteLine($"USBManager: {e}");
                Components.Clear();
            }
        }

        /// <summary>
        /// Controllers already open are kept; new ones are opened and acquired.
        /// </summary>
        private void FindControllers()
        {
            var found = new Dictionary<Guid, JoystickView>();
            foreach (DeviceInstance device in directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly))
            {
                if (!controllers.TryGetValue(device.InstanceGuid, out JoystickView joystick))
                {
                    joystick = new JoystickView(directInput, device.InstanceGuid);
                    joystick.Acquire();
                }
                found[device.InstanceGuid] = joystick;
            }
            Controllers = found;
        }

        private void Poll()
        {
            while (true)
            {
                foreach (JoystickView joystick in Controllers.Values)
                {
                    try
                    {
                        joystick.Poll();
                        JoystickState state = joystick.State;
                        float[] values = new float[8 + BUTTON_COUNT];
                        values[0] = ToAxis(state.X);
                        values[1] = ToAxis(state.Y);
                        values[2] = ToAxis(state.Z);
                        values[3] = ToAxis(state.RotationX);
                        values[4] = ToAxis(state.RotationY);
                        values[5] = ToAxis(state.RotationZ);
                        values[6] = ToAxis(state.Sliders[0]);
                        values[7] = ToAxis(state.Sliders[1]);
                        for (int i = 0; i < BUTTON_COUNT; i++) values[8 + i] = state.Buttons[i] ? 1 : 0;
                        joystick.Values = values;
                    }
                    catch (SharpDXException e)
                    {
                        // An unplugged controller fails until it is found again; its last values stay.
                        Debug.WriteLine($"USBManager: {e.Message}");
                    }
                }
                Thread.Sleep(1000 / Settings.Instance.UsbFrequency);
            }
        }

        /// <summary>
        /// Maps DirectInput's 0..65535 to -1..1.
        /// </summary>
        private static float ToAxis(int value)
        {
            return value / 32767.5f - 1;
        }
    }
}
