using SharpDX.DirectInput;
using System.ComponentModel;
using System;
using ValraRa.Base;
using System.Runtime.CompilerServices;

namespace ValraRa.Extra
{
    /// <summary>
    /// This is a basic joystick class derived from the base class which contains some utility functions for device inputs.
    /// It provides variables which hold button and axis values. In addition, it implementes the INotifyPropertyChange 
    /// interface in order to allow WPF binding.
    /// </summary>
    public class JoystickView : Joystick, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the WPF engine that property has been changed.
        /// </summary>
        /// <param name="name">name of the property</param>
        public void OnPropertyChanged([CallerMemberName] string name = null) 
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Each read polls the device through GetCurrentState and nothing is cached. Two reads in a
        /// row can return different states.
        /// </summary>
        public JoystickState State { get { return GetCurrentState(); } } //returns current state

        // name of the device
        public string ProductName
        {
            get {
                return Information.ProductName;
            }
        }


        /// <summary>
        /// Sized from USBManager.GetInputData() once, when the object is created. Assigning Values
        /// raises PropertyChanged, but writing into the array's elements does not.
        /// </summary>
        private float[] values = new float[USBManager.GetInputData().Length];
        public float[] Values
        {
            get { return values; }
            set
            {
                values = value;
                OnPropertyChanged();
            }
        }

        #region Public Methods

        /// <summary>
        ///  Constructor opening the joystick device.
        /// </summary>
        /// <param name="directInput"></param>
        /// <param name="deviceGuid"></param>
        public JoystickView(DirectInput directInput, Guid deviceGuid)
        : base(directInput, deviceGuid)
        {
        }

        #endregion
    }
}
