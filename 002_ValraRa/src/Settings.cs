/*
 * Keeps user preferences as one JSON line in settings.dat under Program.APPDATA_PATH, rewriting
 * the whole object whenever any property raises a change, including properties of the nested
 * AntiRollover, MotionCompensation, RotationCenter and AutoRotationCenter objects. Load has to run
 * first: until its finally block sets the static _loaded flag, Save writes nothing, so setters
 * fired while Json.NET fills the object do not overwrite the file. The constructor stores each new
 * object in the static Instance, and the nested classes reach Save through it. ChangeLanguage also
 * swaps the WPF string resources for the chosen language.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using ValraRa.Enums;
using ValraRa.Model;

namespace ValraRa;

[Serializable]
public class Settings : INotifyPropertyChanged
{
  /// <summary>
  /// Becomes true in Load's finally block whether or not the file was read; while it is false, Save
  /// writes nothing.
  /// </summary>
  private static bool _loaded;

  private bool ledEnabled = true;

  private bool antiJump;

  private bool buzzer = true;

  private bool smartplug = true;

  private byte antijumpValue = 50;

  private byte gadgetPosition = 1;

  private int gadgetOpacity = 50;

  private AntiRollover antiRollover = new AntiRollover
  {
    Pitch = true,
    Roll = true
  };

  private ObservableCollection<string> hiddenPlugins = new ObservableCollection<string>();

  private bool autoUpdate = true;

  private MotionCompensation motionComp = new MotionCompensation();

  private int usbFrequency = 50;

  private bool notifyHour = true;

  private int ledOffset;

  private bool autoLaunchSteam = true;

  private bool launchInVR = true;

  private int delayData;

  private string language = string.Empty;

  private string favoriteGame = string.Empty;

  private ObservableCollection<EventFeatureMap> buttonFeatures = new ObservableCollection<EventFeatureMap>();

  private bool autoStopPlugin = true;

  private bool checkMultipleNetworkAdapters = true;

  private bool showSplash = true;

  private bool localToWorld;

  /// <summary>
  /// Holds the most recently constructed Settings; the nested classes call Instance?.Save(), so
  /// this object is the one that gets written.
  /// </summary>
  public static Settings Instance { get; private set; }

  public bool LEDenabled
  {
    get => ledEnabled;
    set
    {
      ledEnabled = value;
      OnPropertyChanged();
    }
  }

  public bool Antijump
  {
    get => antiJump;
    set
    {
      antiJump = value;
      OnPropertyChanged();
    }
  }

  public byte AntijumpValue
  {
    get => antijumpValue;
    set
    {
      antijumpValue = value;
      OnPropertyChanged();
    }
  }

  public bool Buzzer
  {
    get => buzzer;
    set
    {
      buzzer = value;
      OnPropertyChanged();
    }
  }

  public bool Smartplug
  {
    get => smartplug;
    set
    {
      smartplug = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// With Populate, a key missing from the JSON is set to its [DefaultValue] value or, without one,
  /// to the type's default; a file lacking GadgetPosition therefore loads 0 here, not the
  /// initializer's 1.
  /// </summary>
  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public byte GadgetPosition
  {
    get => gadgetPosition;
    set
    {
      gadgetPosition = value;
      OnPropertyChanged();
    }
  }

  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public int GadgetOpacity
  {
    get => gadgetOpacity;
    set
    {
      gadgetOpacity = value;
      OnPropertyChanged();
    }
  }

  public AntiRollover Antirollover
  {
    get => antiRollover;
    set
    {
      antiRollover = value;
      OnPropertyChanged();
    }
  }

  public bool AutoUpdate
  {
    get => autoUpdate;
    set
    {
      autoUpdate = value;
      OnPropertyChanged();
    }
  }

  public MotionCompensation MotionComp
  {
    get => motionComp;
    set
    {
      motionComp = value;
      OnPropertyChanged();
    }
  }

  /// <summary>
  /// With no [DefaultValue] given, a file without this key loads null into the collection under
  /// Populate.
  /// </summary>
  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public ObservableCollection<string> HiddenPlugins
  {
    get => hiddenPlugins;
    set
    {
      hiddenPlugins = value;
      OnPropertyChanged();
    }
  }

  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public bool NotifyHour
  {
    get => notifyHour;
    set
    {
      notifyHour = value;
      OnPropertyChanged();
    }
  }

  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public int LedOffset
  {
    get => ledOffset;
    set
    {
      ledOffset = value;
      OnPropertyChanged();
    }
  }

  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public bool AutoLaunchGames
  {
    get => autoLaunchSteam;
    set
    {
      autoLaunchSteam = value;
      OnPropertyChanged();
    }
  }

  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public bool LaunchInVR
  {
    get => launchInVR;
    set
    {
      launchInVR = value;
      OnPropertyChanged();
    }
  }

  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public int DelayData
  {
    get => delayData;
    set
    {
      delayData = value;
      OnPropertyChanged();
    }
  }

  [DefaultValue("")]
  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public string Language
  {
    get => language;
    // The setter is private, but Json.NET can still fill it on load because the property carries
    // [JsonProperty]; other code changes it only through ChangeLanguage.
    private set
    {
      language = value;
      OnPropertyChanged();
    }
  }

  [DefaultValue("")]
  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public string FavoriteGame
  {
    get => favoriteGame;
    set
    {
      favoriteGame = value;
      OnPropertyChanged();
    }
  }

  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public ObservableCollection<EventFeatureMap> ButtonSystemSettings
  {
    get
    {
      // Recreates the collection on demand, so readers get an empty list even if loading left the
      // field null.
      if (buttonFeatures == null)
      {
        buttonFeatures = new ObservableCollection<EventFeatureMap>();
      }

      return buttonFeatures;
    }
    set
    {
      buttonFeatures = value;
      OnPropertyChanged();
    }
  }

  [DefaultValue(true)]
  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public bool AutoStopPlugin
  {
    get => autoStopPlugin;
    set
    {
      autoStopPlugin = value;
      OnPropertyChanged();
    }
  }

  [DefaultValue(true)]
  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public bool CheckNetworkAdapters
  {
    get => checkMultipleNetworkAdapters;
    set
    {
      checkMultipleNetworkAdapters = value;
      OnPropertyChanged();
    }
  }

  [DefaultValue(true)]
  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public bool ShowSplash
  {
    get => showSplash;
    set
    {
      showSplash = value;
      OnPropertyChanged();
    }
  }

  [DefaultValue(50)]
  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public int UsbFrequency
  {
    get => usbFrequency;
    set
    {
      // Zero is ignored and the previous value kept, yet the change is still announced and saved;
      // setting 0 over 50 leaves 50. Negative values are accepted.
      if (value != 0)
      {
        usbFrequency = value;
      }

      OnPropertyChanged();
    }
  }

  [DefaultValue(false)]
  [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
  public bool LocalToWorld
  {
    get => localToWorld;
    set
    {
      localToWorld = value;
      OnPropertyChanged();
    }
  }

  private ResourceDictionary langDictionary { get; set; }

  public event PropertyChangedEventHandler PropertyChanged;

  /// <summary>
  /// Every property change writes the whole object through Save; before Load has finished, that
  /// call does nothing.
  /// </summary>
  protected void OnPropertyChanged([CallerMemberName] string name = null)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    Save();
  }

  public Settings() { Debug.WriteLine("Setting Instance set"); Instance = this; }

  public void Save()
  {
    if (_loaded)
    {
      Debug.WriteLine("Settings - Save");
      // SerializeObject produces unindented output by default, so the JSON stays on the single
      // line that Load reads back.
      var json = GetJSON();
      // Opening without append replaces the previous file contents.
      var file = new StreamWriter($"{Program.APPDATA_PATH}/settings.dat");
      file.WriteLine(json);
      file.Close();
    }
  }

  public static Settings Load()
  {
    try
    {
      var file = new StreamReader($"{Program.APPDATA_PATH}/settings.dat");
      // Only the first line is read, which matches the single line that Save writes.
      string json = file.ReadLine();
      file.Close();

      // TypeNameHandling.Auto mirrors GetJSON, so any $type entries written on save are used again
      // on load.
      return JsonConvert.DeserializeObject<Settings>(json, new JsonSerializerSettings
      {
        TypeNameHandling = TypeNameHandling.Auto
      });
    }
    catch (Exception e)
    {
      // A missing file, a read error or a JSON error all fall back to a new default Settings,
      // which also becomes Instance.
      Debug.WriteLine($"settings.dat Exception - {e}");
      return CreateDefaultSetting();
    }
    finally
    {
      // Runs on both paths, after the object to be returned has been built, so Save only starts
      // writing from this point on.
      _loaded = true;
      Console.WriteLine("Settings - loaded!");
    }
  }

  public void ChangeLanguage(string lang)
  {
    Language = lang;
    Save();
    // The resource swap comes after the language is stored, and its failures are caught inside, so
    // the chosen language stays saved even if its strings cannot load.
    SetLanguageDictionary(lang);
  }

  public void SetLanguageDictionary(string lang)
  {
    try
    {
      // Removing the previous language dictionary keeps a single language merged, so keys from the
      // old language do not linger.
      if (langDictionary != null)
      {
        Application.Current.Resources.MergedDictionaries.Remove(langDictionary);
      }

      ResourceDictionary dict = new();
      // The field is assigned before Source is set; if loading throws, it refers to a dictionary
      // that was never added, and the next call's Remove simply finds nothing.
      langDictionary = dict;
      // The pack URI selects Stringresource_<lang>.xaml from the application's resources; for
      // example, lang "en" gives Stringresource_en.xaml.
      dict.Source = new Uri("pack://application:,,,/DalvoLio Game Engine;component/Resources/StringResources/Stringresource_" + lang + ".xaml", UriKind.RelativeOrAbsolute);
      Application.Current.Resources.MergedDictionaries.Add(dict);
    }
    catch (IOException)
    {
      // An unknown language or a malformed resource file is only logged, and whatever strings are
      // already merged stay in use.
      Debug.WriteLine("Cant find resource dictionary for language - " + lang);
    }
    catch (System.Windows.Markup.XamlParseException)
    {
      Debug.WriteLine("XMLParse error");
    }
  }

  private static Settings CreateDefaultSetting() { return new Settings(); }

  /// <summary>
  /// With Auto, a $type entry is written only where an object's runtime type differs from the
  /// declared type of its property.
  /// </summary>
  private string GetJSON() { return JsonConvert.SerializeObject(this, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto }); }

  public class AntiRollover : INotifyPropertyChanged
  {
    private bool pitch;
    private bool roll;

    public bool Pitch
    {
      get => pitch;
      set
      {
        pitch = value;
        OnPropertyChanged();
      }
    }

    public bool Roll
    {
      get => roll;
      set
      {
        roll = value;
        OnPropertyChanged();
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string name = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

      // This object holds no link to its owner, so it saves the outer Settings through the static
      // Instance.
      Instance?.Save();
    }
  }

  public class MotionCompensation : INotifyPropertyChanged
  {
    private bool trackerMMF = true;

    private MCSW mcSw = MCSW.OPENVR;

    private MMFDOF mmfDof = MMFDOF.DOF6;

    private MMFAXES mmfAxes = MMFAXES.ALL;

    private MMFType mmfType = MMFType.SIMDATA;

    private MMFROTMODE mmfRotMode = MMFROTMODE.MANUAL;

    /// <summary>
    /// AutoRotationCenter's constructor assigns through the X/Y/Z setters, so building it also
    /// calls Instance?.Save(), which writes only once Load has finished.
    /// </summary>
    private AutoRotationCenter autoRotCenter = new AutoRotationCenter(0, 0, 0);

    private int mmfFrequency = 100;

    private RotationCenter rotationCenter = new RotationCenter
    {
      Height = 62.5f,
      HeadDistance = 10
    };

    public RotationCenter RotCenter
    {
      get => rotationCenter;
      set
      {
        rotationCenter = value;
        OnPropertyChanged();
      }
    }

    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    public MMFDOF MMFDof
    {
      get => mmfDof;
      set
      {
        mmfDof = value;
        OnPropertyChanged();
      }
    }

    public MMFAXES MMFAxes
    {
      get => mmfAxes;
      set
      {
        mmfAxes = value;
        OnPropertyChanged();
      }
    }

    public MMFType MMFType
    {
      get => mmfType;
      set
      {
        mmfType = value;
        OnPropertyChanged();
      }
    }

    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    public MMFROTMODE MMFRotMode
    {
      get => mmfRotMode;
      set
      {
        mmfRotMode = value;
        OnPropertyChanged();
      }
    }

    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    public AutoRotationCenter AutoRotCenter
    {
      get => autoRotCenter;
      set
      {
        autoRotCenter = value;
        OnPropertyChanged();
      }
    }

    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    public int MMFFrequency
    {
      get => mmfFrequency;
      set
      {
        // Only positive values are kept; 0 or a negative leaves the current rate (for example 100)
        // unchanged while still notifying and saving.
        if (value > 0)
        {
          mmfFrequency = value;
        }

        OnPropertyChanged();
      }
    }

    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    public bool TrackerMemoryFile
    {
      get => trackerMMF;
      set
      {
        trackerMMF = value;
        OnPropertyChanged();
      }
    }

    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    public MCSW McSw
    {
      get => mcSw;
      set
      {
        mcSw = value;
        OnPropertyChanged();
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string name = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

      // A change to any motion-compensation value rewrites the whole settings file through the
      // outer Settings.
      Instance?.Save();
    }
  }

  public class RotationCenter : INotifyPropertyChanged
  {
    private float height;
    private float headDistance;

    public float Height
    {
      get => height;
      set
      {
        height = value;
        OnPropertyChanged();
      }
    }

    public float HeadDistance
    {
      get => headDistance;
      set
      {
        headDistance = value;
        OnPropertyChanged();
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string name = null)

    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

      Instance?.Save();
    }
  }

  public class AutoRotationCenter : INotifyPropertyChanged
  {
    private float x;
    private float y;
    private float z;

    public AutoRotationCenter(float x, float y, float z)
    {
      // Assigning through the properties applies the NaN check to constructor arguments as well.
      X = x;
      Y = y;
      Z = z;
    }

    public float X
    {
      get => x;
      set
      {
        // NaN is replaced by 0, so it is never stored or saved; setting X = float.NaN reads back
        // as 0.
        if (float.IsNaN(value))
        {
          x = 0;
        }
        else
        {
          x = value;
        }

        OnPropertyChanged();
      }
    }

    public float Y
    {
      get => y;
      set
      {
        if (float.IsNaN(value))
        {
          y = 0;
        }
        else
        {
          y = value;
        }

        OnPropertyChanged();
      }
    }

    public float Z
    {
      get => z;
      set
      {
        if (float.IsNaN(value))
        {
          z = 0;
        }
        else
        {
          z = value;
        }

        OnPropertyChanged();
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string name = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

      Instance?.Save();
    }
  }
}
