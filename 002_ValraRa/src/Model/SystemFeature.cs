/*
 * Serializable, bindable action that a button event can trigger: Type picks what happens and Param
 * carries its argument. Invoke hands Run to the main window's dispatcher. Run switches on Type to
 * send a key, start a process, toggle mute, lock the workstation, start or stop the device
 * selected in YawController, or start the favorite.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Threading;
using ValraRa.Base;
using ValraRa.Enums;
using ValraRa.Extra;
using YawGEAPI;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ValraRa.Model
{
    [Serializable]
    public class SystemFeature : EventFeature, INotifyPropertyChanged
    {
        /// <summary>
        /// WM_APPCOMMAND with APPCOMMAND_VOLUME_MUTE in lParam is the Windows message the MUTE case
        /// sends to toggle system mute.
        /// </summary>
        private const int APPCOMMAND_VOLUME_MUTE = 0x80000;
        private const int WM_APPCOMMAND = 0x319;

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessageW(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool LockWorkStation();

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private SYSTEM_FEATURE_TYPE type;

        public SYSTEM_FEATURE_TYPE Type
        {
            get { return type; }
            set { type = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Argument for Type: a SendKeys key name for KEYSTROKE, or a path with optional arguments
        /// after '|' for PROCESS_START.
        /// </summary>
        private string param = string.Empty;
        public string Param
        {
            get { return param; }
            set { param = value; OnPropertyChanged(); }
        }

        #region Public Methods
        /// <summary>
        /// Invokes the set system feature.
        /// </summary>
        public void Invoke()
        {
            // Runs it synchronously on the main window's dispatcher thread, so the caller blocks
            // until the action finishes. SendKeys, the window handle and the MainWindow calls are
            // all reached on that thread.
            MainWindow.Instance.Dispatcher.Invoke(Run);
        }

        #endregion
        public SystemFeature() : base() 
        { 
        }

        private void Run()
        {
            // The main window's handle serves as both target and source of the mute app command.
            var handle = new WindowInteropHelper(MainWindow.Instance).Handle;

            switch (Type)
            {
                case SYSTEM_FEATURE_TYPE.KEYSTROKE:
                    Debug.WriteLine("Sending KEYSTROKE " + Param);
                    try
                    {
                        // Param is wrapped in braces so it is read as a named key; for example,
                        // ENTER becomes {ENTER}. A name SendKeys rejects throws ArgumentException,
                        // which is ignored.
                        System.Windows.Forms.SendKeys.SendWait("{" + Param + "}");
                    }
                    catch (ArgumentException) { }
                    break;
                case SYSTEM_FEATURE_TYPE.PROCESS_START:
                    Debug.WriteLine("Starting process " + Param);
                    try
                    {
                        // For "notepad.exe|notes.txt" this starts notepad.exe with notes.txt as
                        // its arguments. Pieces after the second are ignored, and any start
                        // failure is only logged.
                        string[] data = param.Split('|');

                        if (data.Length > 1)
                            Process.Start(data[0], data[1]);
                        else
                            Process.Start(data[0]);
                    }
                    catch (Exception)
                    {
                        Debug.WriteLine("Failed process start");
                    }
                    break;
                case SYSTEM_FEATURE_TYPE.MUTE:
                    // The new state is read before the app command toggles it.
                    var mute = !AudioManager.GetMasterVolumeMute();
                    SendMessageW(handle, WM_APPCOMMAND, handle,
                        (IntPtr)APPCOMMAND_VOLUME_MUTE);

                    // Sets the expected state repeatedly until the read-back matches, with no
                    // limit on attempts.
                    do
                    {
                        AudioManager.SetMasterVolumeMute(mute);
                    } while (AudioManager.GetMasterVolumeMute() != mute);

                    break;
                case SYSTEM_FEATURE_TYPE.LOCK:
                    LockWorkStation();
                    break;
                case SYSTEM_FEATURE_TYPE.DEVICESTART:
                    YawController.Instance.StartDevice();
                    break;
                case SYSTEM_FEATURE_TYPE.DEVICESTOP:
                    YawController.Instance.StopDevice();
                    break;
                case SYSTEM_FEATURE_TYPE.DEVICESTARTSTOP:
                    // Toggles by current state; any state other than STOPPED or STARTED leaves the
                    // device alone.
                    var state = YawController.Instance.SelectedDevice.State;

                    if (state == DeviceState.STOPPED)
                    {
                        YawController.Instance.StartDevice();
                    }
                    else if (state == DeviceState.STARTED)
                    {
                        YawController.Instance.StopDevice();
                    }
                    break;
                case SYSTEM_FEATURE_TYPE.STARTFAVORITE:
                    MainWindow.Instance.StartFavorite();
                    break;
            }
        }
    }
}
