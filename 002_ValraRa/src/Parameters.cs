/*
 * Holds one device's tunable values as bindable properties; most setters store the value, raise
 * PropertyChanged, and then, unless SetByVM is true, push the new value to YawController.Instance.
 * SetByVM lets the values be filled in without anything being sent back. LedNum and LedConfig only
 * notify, while LedUdp edits one byte of the LED array and always sends the whole array.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ValraRa;

public class Parameters : INotifyPropertyChanged
{
  /// <summary>
  /// While true, setters only store and notify; no YawController call is made. It is a plain public
  /// field, so changing it raises no event.
  /// </summary>
  public bool SetByVM = false;

  private byte power;

  private byte rollLimit;

  private byte pitchLimitF;

  private byte pitchLimitB;

  private byte ledNum;

  private byte vibrationLimit;

  private byte[] ledConfig;

  private uint yawLimit;

  private float yawReturn;

  private bool hasYawLimit;

  private bool hasVibration;

  public byte Power
  {
    get => power;
    set
    {
      power = value;
      OnPropertyChanged();
      if (!SetByVM)
        YawController.Instance.SetPower(value);
    }
  }

  public byte RollLimit
  {
    get => rollLimit;
    set
    {
      rollLimit = value;
      OnPropertyChanged();
      // The three tilt limits always travel together, so changing one limit resends the current
      // values of the other two.
      if (!SetByVM)
        YawController.Instance.SetTiltLimits(pitchLimitF, pitchLimitB, rollLimit);
    }
  }

  public byte PitchLimitF
  {
    get => pitchLimitF;
    set
    {
      pitchLimitF = value;
      OnPropertyChanged();
      if (!SetByVM)
        YawController.Instance.SetTiltLimits(pitchLimitF, pitchLimitB, rollLimit);
    }
  }

  public byte PitchLimitB
  {
    get => pitchLimitB;
    set
    {
      pitchLimitB = value;
      OnPropertyChanged();
      if (!SetByVM)
        YawController.Instance.SetTiltLimits(pitchLimitF, pitchLimitB, rollLimit);
    }
  }

  public byte LedNum
  {
    get => ledNum;
    set
    {
      ledNum = value;
      OnPropertyChanged();
    }
  }

  public byte[] LedConfig
  {
    get => ledConfig;
    set
    {
      ledConfig = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// Reads the byte at index 34 of ledConfig as a 1/0 flag; with no LED array loaded, the getter
  /// reports false.
  /// </summary>
  public bool LedUdp
  {
    get
    {
      if (ledConfig != null)
        return ledConfig[34] == 1;

      return false;
    }

    set
    {
      ledConfig[34] = (byte)(value ? 1 : 0);
      OnPropertyChanged();
      // Unlike the other setters, this one does not check SetByVM and sends the full LED array on
      // every change.
      YawController.Instance.SendLED(ledConfig);
    }
  }

  public uint YawLimit
  {
    get => yawLimit;
    set
    {
      yawLimit = value;
      OnPropertyChanged();
      if (!SetByVM)
        YawController.Instance.SetYawLimit((int)yawLimit);
    }
  }

  public float YawReturn
  {
    get => yawReturn;
    set
    {
      yawReturn = value;
      OnPropertyChanged();
      if (!SetByVM)
        YawController.Instance.SetYawReturn(yawReturn);
    }
  }

  public bool HasYawLimit
  {
    get => hasYawLimit;
    set
    {
      hasYawLimit = value;
      OnPropertyChanged();
      if (!SetByVM)
        YawController.Instance.SetHasYawLimit(hasYawLimit);
    }
  }

  public bool HasVibration
  {
    get => hasVibration;
    set
    {
      hasVibration = value;
      OnPropertyChanged();
      // The vibration switch and its limit share one call, so both setters send both current
      // values.
      if (!SetByVM)
        YawController.Instance.SetHasVibration(hasVibration, vibrationLimit);
    }
  }

  public byte VibrationLimit
  {
    get => vibrationLimit;
    set
    {
      vibrationLimit = value;
      OnPropertyChanged();
      if (!SetByVM)
        YawController.Instance.SetHasVibration(hasVibration, vibrationLimit);
    }
  }

  public event PropertyChangedEventHandler PropertyChanged;

  public void OnPropertyChanged([CallerMemberName] string name = null)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
  }
}
