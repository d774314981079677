/*
 * Reads and sets the mute flag of the default playback (render, multimedia) endpoint through
 * NAudio's Core Audio wrapper.
 */
using NAudio.CoreAudioApi;

namespace ValraRa.Extra
{
    /// <summary>
    /// Mute of the default output device.
    /// </summary>
    public static class AudioManager
    {
        public static bool GetMasterVolumeMute()
        {
            // Each call looks up the default device again and disposes it, so a default-device
            // change between calls takes effect.
            using (var enumerator = new MMDeviceEnumerator())
            using (var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia))
                return device.AudioEndpointVolume.Mute;
        }

        public static void SetMasterVolumeMute(bool mute)
        {
            using (var enumerator = new MMDeviceEnumerator())
            using (var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia))
                device.AudioEndpointVolume.Mute = mute;
        }
    }
}
