using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Timers;
using YawGEAPI;

namespace ValraRa
{
    /// <summary>
    /// Plays an LED effect on the seat while a game runs: every 100 ms the next frame's colour goes
    /// to all LEDs, wrapping after the last frame. Nothing is sent while Settings.LEDenabled is off
    /// or the effect has no frames.
    /// </summary>
    public class LEDEffects
    {
        public static LEDEffects Instance { get; private set; }

        private readonly Timer timer = new Timer(100);
        private LedEffect effect;
        private int frame;

        public LEDEffects()
        {
            Instance = this;
            timer.Elapsed += Tick;
        }

        public void Start(LedEffect effect)
        {
            this.effect = effect;
            frame = 0;
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        private void Tick(object sender, ElapsedEventArgs e)
        {
            var colors = effect?.Colors;
            if (!Settings.Instance.LEDenabled || colors == null || colors.Count == 0) return;
            try
            {
                // The frames may be edited meanwhile, so the index wraps at the current count.
                frame %= colors.Count;
                YawController.Instance.SendAllColor(colors[frame]);
                frame++;
            }
            catch (NullReferenceException)
            {
                // The LED buffer exists only after YawController.Connect.
                Debug.WriteLine("LEDEffects: no seat connected");
            }
            catch (SocketException ex)
            {
                Debug.WriteLine($"LEDEffects: {ex.Message}");
            }
        }
    }
}
