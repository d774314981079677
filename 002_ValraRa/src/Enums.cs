namespace ValraRa.Enums
{
    public enum DeviceState { STOPPED, STARTED, NOTRACKER, PARKING, EMERGENCYSWITCH }

    public enum DeviceType { YAW1, YAW2, DALVOLIO_MOTION }

    /// <summary>
    /// Names must equal the edition strings the seat sends in its system info reply.
    /// </summary>
    public enum DeviceEdition { STANDARD }

    /// <summary>
    /// One output slot per name, in this order: yaw, pitch, roll, buzzer amplitude, buzzer Hz, plug.
    /// </summary>
    public enum OutputType { YAW, PITCH, ROLL, BUZZER_AMPLITUDE, BUZZER_HZ, PLUG }

    public enum MMFType { GAMEDATA, SIMDATA }

    public enum MMFAXES { ALL, YAW }

    public enum MMFDOF { DOF6, DOF3 }

    public enum MCSW { OPENVR }

    public enum MMFROTMODE { MANUAL, AUTO }

    public enum SYSTEM_FEATURE_TYPE { KEYSTROKE, PROCESS_START, MUTE, LOCK, DEVICESTART, DEVICESTOP, DEVICESTARTSTOP, STARTFAVORITE }

    public enum OnlineProfileState { UNKNOWN, UPDATED, OUTDATED }

    public enum ComponentSource { PLUGINSYS, USBSYS }
}
