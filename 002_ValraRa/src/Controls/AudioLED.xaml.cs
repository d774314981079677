using NAudio.Wave;
using System;
using System.Windows;
using System.Windows.Media;
using YawGEAPI;

namespace ValraRa.Controls
{
    /// <summary>
    /// Sends the picked colour to all LEDs, scaled by the loudness of the default output device,
    /// while the window is open.
    /// </summary>
    public partial class AudioLED : Window
    {
        private readonly WasapiLoopbackCapture capture = new WasapiLoopbackCapture();

        public AudioLED()
        {
            InitializeComponent();
            capture.DataAvailable += Capture_DataAvailable;
            capture.StartRecording();
        }

        /// <summary>
        /// Runs on the capture thread. The loudness is the peak of the block's 32-bit float
        /// samples (0 to 1); the colour is scaled and sent on the UI thread, which owns the picker.
        /// </summary>
        private void Capture_DataAvailable(object sender, WaveInEventArgs e)
        {
            float peak = 0;
            for (int i = 0; i + 4 <= e.BytesRecorded; i += 4)
                peak = Math.Max(peak, Math.Abs(BitConverter.ToSingle(e.Buffer, i)));
            float loudness = Math.Min(peak, 1);

            Dispatcher.BeginInvoke((Action)(() =>
            {
                level.Value = loudness;
                Color c = colorCanvas.SelectedColor;
                try
                {
                    YawController.Instance.SendAllColor(new YawColor((byte)(c.R * loudness), (byte)(c.G * loudness), (byte)(c.B * loudness)));
                }
                catch (Exception)
                {
                    // No seat is connected: nothing to send to.
                }
            }));
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            capture.StopRecording();
            capture.Dispose();
        }
    }
}
