/*
 * Represents one device with bindable identity and status properties, most of which raise
 * PropertyChanged when set. Name and Ip are fixed by the constructor, and each device owns its own
 * Parameters object.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ValraRa.Enums;

namespace ValraRa;

public class YawDevice : INotifyPropertyChanged
{
  private DeviceState _state = DeviceState.STOPPED;

  /// <summary>
  /// Public fixed-size arrays (10 bytes and 3 floats) that other code reads and fills in place by
  /// reference.
  /// </summary>
  public byte[] temps = new byte[10];

  public float[] sim_offsets = new float[3];

  private DeviceEdition deviceEdition;

  private DeviceType deviceType;

  private bool occupied;

  private bool calibrationFlag;

  private bool virtualUsb;

  /// <summary>
  /// Each device starts with its own Parameters, whose setters talk to YawController.Instance
  /// unless SetByVM is true.
  /// </summary>
  public Parameters DeviceParams { get; set; } = new Parameters();

  public event PropertyChangedEventHandler PropertyChanged;

  public DeviceEdition Edition
  {
    get => deviceEdition;
    set
    {
      deviceEdition = value;
      OnPropertyChanged();
    }
  }

  public DeviceType Type
  {
    get => deviceType;
    set
    {
      deviceType = value;
      OnPropertyChanged();
    }
  }

  public string Name { get; private set; }

  public string Ip { get; private set; }

  public DeviceState State
  {
    get => _state;
    set
    {
      _state = value;
      OnPropertyChanged();
    }
  }

  public bool Occupied
  {
    get => occupied;
    set
    {
      occupied = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Unlike the other settable properties, changing this one raises no PropertyChanged.
  /// </summary>
  public bool CalibrationFlag
  {
    get => calibrationFlag;
    set => calibrationFlag = value;
  }

  public bool VirtualUsb
  {
    get => virtualUsb;
    set
    {
      virtualUsb = value;
      OnPropertyChanged();
    }
  }

  public YawDevice(DeviceType type, string name, string ip)
  {
    // Type is assigned through its setter, but no handler can be subscribed yet, so the raised
    // event reaches nobody.
    Type = type;
    Name = name;
    Ip = ip;
  }

  protected void OnPropertyChanged([CallerMemberName] string name = null)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
  }
}
