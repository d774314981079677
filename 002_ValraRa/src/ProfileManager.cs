/*
 * Runs game telemetry and USB joystick inputs through the selected per-game profile of component
 * rows, then writes the result to the controller as yaw, pitch and roll, buzzer and plug values.
 * PluginSelected must run first: it sizes the input and per-slot arrays and loads the game's
 * profile file, or creates it. SetInput fills inputArray, and each CalculateOutput pass rebuilds
 * outputArray under a lock on that array. Rows keep history in prevValues, prevRawValues and
 * spikeData, indexed by slot, with game rows first and USB rows after them. A 0.2 s dispatcher
 * timer refreshes bound views and can briefly override the orientation to signal each in-game
 * hour. The nested PluginProfiles set is saved as one JSON line with type names and read back only
 * after a check of those type names.
 */
using YawGEAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Threading;
using ValraRa.Enums;
using System.Diagnostics;
using ValraRa.Extra;
using ValraRa.Base;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace ValraRa
{
    public class ProfileManager : IProfileManager, INotifyPropertyChanged
    {
        /// <summary>
        /// True for the math steps that combine the value with a second input (otherInput in
        /// DoMaths). ABS, POW, SQRT and RECIPROCAL use only the running value.
        /// </summary>
        public static bool OtherInputNeeded(MathType i)
        {
            return OtherInputsNeeded.Contains(i);
        }
        public static List<MathType> OtherInputsNeeded = new List<MathType>
        {
            MathType.ADD,
            MathType.SUBTRACT,
            MathType.MULTIPLY,
            MathType.DIVIDE,
            MathType.CLAMP
        };
        /// <summary>
        /// All profiles for the current game. Loading or resetting replaces the whole object, and
        /// it is what SaveProfile writes by default.
        /// </summary>
        PluginProfiles profile = new PluginProfiles();

        /// <summary>
        /// Set by the constructor with a trailing slash, so ProfilePath can append a file name
        /// directly.
        /// </summary>
        private static string PROFILES_DIR; //Path to your yaw profiles.

        /// <summary>
        /// Sized by PluginSelected to the plugin's input count. It is null until then, so SetInput,
        /// GetInput and CalculateOutput need a selected plugin.
        /// </summary>
        private float[] inputArray; //Game inputs, float values
        /// <summary>
        /// Holds one slot per OutputType name. CalculateOutput uses 0 to 2 as yaw, pitch and roll,
        /// 3 and 4 for the buzzer and 5 for the plug. The array is also the lock object shared by
        /// CalculateOutput and GetOutput.
        /// </summary>
        private float[] outputArray; //Output component values

        /// <summary>
        /// Only updated while Antijump is on, and it holds the yaw before the offset is subtracted.
        /// </summary>
        private float previousYaw = 0; //Previous yaw, "AntiJump"
        private float yawOffset = 0; //Yawjump, yawOffset will be subtracted from yaw to compensate for yaw jumps, like from 90.0 to -90.0 degrees.

        /// <summary>
        /// Each slot's last output before inversion. It is the start of smoothing and the running
        /// total for NON_CENTERING rows.
        /// </summary>
        private float[] prevValues;
        /// <summary>
        /// Each slot's raw input from the previous pass, written at the end of CalculateOutput.
        /// RELATIVE rows and spike detection compare against it.
        /// </summary>
        private float[] prevRawValues;

        /// <summary>
        /// Each slot's final value after inversion, exposed for display. Constant and disabled rows
        /// leave their slot unchanged.
        /// </summary>
        private float[] componentOutput;
        private SpikeData[] spikeData;

        public static ProfileManager Instance { get; private set; }
        public string CurrentGameName { get; private set; }
        public float[] InputArray => inputArray;
        public float[] ComponentOutputArray => componentOutput;

        private string[] currentPluginData;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// value is the offset input captured on the frame a jump was detected, and t is the blend
        /// progress from that value toward the live input, rising to 1.
        /// </summary>
        public struct SpikeData
        {
            public float value;
            public float t;
        }

        /// <summary>
        /// Null until PluginSelected. The default-profile paths call its DefaultProfile and
        /// DefaultLED.
        /// </summary>
        Game currentGame = null;
        YawController controller;

        //Force movement variables
        public bool OverrideMovement = false;
        /// <summary>
        /// While OverrideMovement is set, CalculateOutput replaces the three orientation outputs
        /// with this vector after the profile has been evaluated.
        /// </summary>
        public Vector3 overridePos = new Vector3();
        /// <summary>
        /// Ticks left in the hour wobble. notifiedHourTime records the timer second already
        /// handled, so later ticks within the same second do not restart it.
        /// </summary>
        int notifyMovementTimer = 0;
        int notifiedHourTime = 0;

        /// <summary>
        /// Creates the Profiles folder if needed, sizes outputArray from the OutputType enum,
        /// publishes Instance and starts the UI timer. PluginProfiles.Select saves through
        /// Instance, so this constructor must have run first.
        /// </summary>
        public ProfileManager(YawController controller)
        {
            this.controller = controller;

            if (!Directory.Exists(Program.APPDATA_PATH + "/Profiles")) Directory.CreateDirectory(Program.APPDATA_PATH + "/Profiles");

            PROFILES_DIR = Program.APPDATA_PATH + "/Profiles/";

            int outputLength = Enum.GetNames(typeof(Enums.OutputType)).Length;
            Debug.WriteLine("output array size: " + outputLength);
            outputArray = new float[outputLength];
            // Set after the output array, which the memory-file thread reads.
            Instance = this;

            // A DispatcherTimer ticks on the dispatcher of the thread that created it, so these
            // notifications and the override fields change on that thread.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.2);
            timer.Tick += new EventHandler((object o, EventArgs e) =>
            {
                try
                {
                    // The arrays change in place and raise no events of their own, so bound views
                    // re-read them here five times a second.
                    OnPropertyChanged("InputArray");
                    OnPropertyChanged("ComponentOutputArray");

                    //Notify about hour passed using movement
                    if (MainWindow.Instance.InGame && Settings.Instance.NotifyHour)
                    {
                        int inGameTime = (int)MainWindow.Instance.statusBar.InGameTimer;

                        // Fires once on every positive multiple of 3600 of the in-game timer,
                        // though that whole second spans several ticks. It starts a four-tick
                        // wobble of about 0.8 s at the 0.2 s interval.
                        if (inGameTime > 0 && inGameTime % 3600 == 0 && inGameTime != notifiedHourTime)
                        {
                            notifiedHourTime = inGameTime;
                            Debug.WriteLine("Notify hour");
                            notifyMovementTimer = 4;
                            OverrideMovement = true;
                        }

                        // With 4 ticks, Z goes 10, -10, 10, -10. On the last tick the counter
                        // reaches 0 and the override is cleared. X and Y copy the current yaw and
                        // pitch outputs, so only the roll slot swings.
                        if (notifyMovementTimer > 0)
                        {
                            float posZ = 0;
                            if (notifyMovementTimer % 2 == 0) posZ = 10;
                            else posZ = -10;

                            overridePos.X = GetOutput(0);
                            overridePos.Y = GetOutput(1);

                            overridePos.Z = posZ;

                            notifyMovementTimer--;
                            if (notifyMovementTimer <= 0) OverrideMovement = false;
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
            timer.Start();
        }

        /// <summary>
        /// The per-slot arrays are first sized by the plugin's input count, and CalculateOutput
        /// resizes them to the real slot count on its first pass. After loading, an invalid profile
        /// is reported and the selected profile is overwritten with the plugin defaults and saved.
        /// </summary>
        public void PluginSelected(Game plugin, string gameName)
        {
            this.currentGame = plugin;
            this.CurrentGameName = gameName;

            currentPluginData = plugin.GetInputData();
            inputArray = new float[currentPluginData.Length];

            prevValues = new float[currentPluginData.Length];
            prevRawValues = new float[currentPluginData.Length];
            spikeData = new SpikeData[currentPluginData.Length];

            componentOutput = new float[currentPluginData.Length];

            CheckGameProfile();
            if (!ValidateGameProfile())
            {
                MainWindow.ShowNotification(NotificationType.ERROR, LanguageDatabase.GetString("invalidprofile"));
                ResetProfile();
            }
        }


        /// <summary>
        /// Fails when nothing is selected or a row points past the arrays. For example, with 8
        /// plugin inputs, a non-constant row with Input_index 8 fails. Constant rows read no input,
        /// so their Input_index is not checked.
        /// </summary>
        bool ValidateGameProfile()
        {
            if (profile.SelectedProfile() == null) return false;

            foreach (Profile_Component c in profile.SelectedProfile().components)
            {
                if (c.Input_index >= inputArray.Length && !c.Constant)
                {
                    return false;
                }

                if (c.Output_index >= outputArray.Length)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the same bounds to a supplied list of rows, but still returns false when the set
        /// has no selected profile.
        /// </summary>
        public bool ValidateGameProfile(List<Profile_Component> components)
        {
            if (profile.SelectedProfile() == null) return false;

            foreach (Profile_Component c in components)
            {
                if (c.Input_index >= inputArray.Length && !c.Constant)
                {
                    return false;
                }

                if (c.Output_index >= outputArray.Length)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A missing file is not an error here: a one-profile default set is created and written
        /// instead.
        /// </summary>
        private void CheckGameProfile()
        {
            if (File.Exists(ProfilePath()))
            {
                Debug.WriteLine("Profile file exists for " + CurrentGameName);
                LoadProfile();
            }
            else
            {
                Debug.WriteLine("Profile file doesnt exists for " + CurrentGameName + ", creating default profile");
                ResetProfileFile();
            }
        }

        /// <summary>
        /// Discards every profile for the game and writes a single "Default" built from the plugin
        /// defaults. A new set has selectedIndex 0, so that profile is selected.
        /// </summary>
        void ResetProfileFile()
        {
            MainWindow.ShowNotification(NotificationType.INFO, LanguageDatabase.GetString("corruptprofile"));
            profile = new PluginProfiles();
            profile.Add("Default", currentGame.DefaultProfile(), currentGame.DefaultLED());
            SaveProfile();
        }

        //Get where to store the .yawprofile 
        private string ProfilePath(string name = null)
        {
            if (name == null) name = CurrentGameName;
            return PROFILES_DIR + name + ".yawprofile";
        }

        /// <summary>
        /// Any JsonException, from parsing, from the type check or from deserialising, rewrites the
        /// file with defaults. Other errors only show a notification. A file that vanishes between
        /// the existence check and the read is ignored silently.
        /// </summary>
        private void LoadProfile()
        {
            try
            {
                Debug.WriteLine("Trying to load profile for " + CurrentGameName);
                StreamReader sr = new StreamReader(ProfilePath());
                // Only the first line is read. SaveProfile writes the whole set as one unindented
                // JSON line, so the file must stay single-line.
                // An empty file reads as empty text, which fails to parse like malformed JSON.
                string jsonProfile = sr.ReadLine() ?? string.Empty;
                sr.Close();
                
                // The type check runs before deserialising because TypeNameHandling.Auto creates
                // whatever type a $type entry names. A rejection throws
                // JsonSerializationException, which falls into the reset path below.
                EnsureProfileTypes(jsonProfile);

                profile = null;
                profile = JsonConvert.DeserializeObject<PluginProfiles>(jsonProfile, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto
                });

                Debug.WriteLine("Found " + (profile.profiles.Count) + " profile(s)");
            } 
            catch (JsonException)
            {
                MainWindow.ShowNotification(NotificationType.ERROR, LanguageDatabase.GetString("errorloadingprofile"));
                ResetProfileFile();
            } 
            catch (FileNotFoundException)
            {
                
            }
            catch(Exception)
            {
                MainWindow.ShowNotification(NotificationType.ERROR, LanguageDatabase.GetString("errorloadingprofile"));
            }
        }

        //Only types of the application and the plugin API may be named in a profile file
        private static void EnsureProfileTypes(string json)
        {
            foreach (JToken token in JObject.Parse(json).DescendantsAndSelf())
            {
                if (token is JProperty prop && prop.Name == "$type")
                {
                    Type t = Type.GetType(prop.Value.ToString(), false);
                    if (t == null || (t.Assembly != typeof(ProfileManager).Assembly && t.Assembly != typeof(Profile_Component).Assembly))
                        throw new JsonSerializationException("Unsupported type in profile: " + prop.Value);
                }
            }
        }

        /// <summary>
        /// Reads another game's file without changing the current state. Any failure, such as a
        /// missing or empty file or a rejected type, shows a notification and returns null, so
        /// callers must handle null.
        /// </summary>
        public PluginProfiles GetProfilesForGame(string name)
        {
            try
            {
                Debug.WriteLine("Trying to load profile for " + name);
                StreamReader sr = new StreamReader(ProfilePath(name));
                string jsonProfile = sr.ReadLine();
                sr.Close();
                // Read like LoadProfile, so USB rows and conditions keep their types.
                EnsureProfileTypes(jsonProfile);
                return JsonConvert.DeserializeObject<PluginProfiles>(jsonProfile, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto
                });

            }
            catch (Exception)
            {
                MainWindow.ShowNotification(NotificationType.ERROR, LanguageDatabase.GetString("errorloadingprofile"));
                return null;
            }
        }

        /// <summary>
        /// Each call advances componentIndex by exactly one, whatever the row does, so the per-slot
        /// arrays stay aligned with row order. A constant row adds MultiplierPos, negated when
        /// Inverse is set, straight into its output and skips smoothing, Limit and componentOutput.
        /// Other rows go through offset, spike flattening, mode, deadzone, maths, multiplier,
        /// smoothing, Limit and inversion.
        /// </summary>
        private void CalculateComponent(Profile_Component component, float input, ref int componentIndex)
        {
            if (component.Enabled)
            {
                // A row that is skipped still takes its slot, like a disabled one.
                if (!DoConditions(component.Condition)) { componentIndex++; return; }

                if (component.Constant)
                {
                    outputArray[component.Output_index] += component.Inverse ? -component.MultiplierPos : component.MultiplierPos;
                    componentIndex++;
                    return;
                }

                float processedInput = input + component.Offset;

                // A jump is detected on the raw input, without the offset, and only once the
                // previous blend has finished. With Strength 0.25, t runs 0, 0.25, 0.5, 0.75 and
                // then 1 over five frames. RELATIVE and NON_CENTERING rows reassign processedInput
                // below, so the flattened value only carries on in the other modes.
                if (component.Spikeflatter?.Enabled == true)
                {
                    float prevInput = prevRawValues[componentIndex];
                    float spikeT = spikeData[componentIndex].t;

                    if (Math.Abs(input - prevInput) > component.Spikeflatter.Limit && spikeT >= 1.0f)
                    {
                        spikeData[componentIndex].value = processedInput;
                        spikeData[componentIndex].t = 0.0f;
                    }

                    processedInput = Helpers.Lerp(spikeData[componentIndex].value, input + component.Offset, spikeData[componentIndex].t);
                    spikeData[componentIndex].t += component.Spikeflatter.Strength;
                    if (spikeData[componentIndex].t >= 1.0f) spikeData[componentIndex].t = 1.0f;
                }
                

                // RELATIVE uses the change in raw input since the previous pass, without the
                // offset. Readings of 12 then 15 give 3.
                if (component.Type == ProfileComponentType.RELATIVE)
                {
                    //Relative mode
                    processedInput = input - prevRawValues[componentIndex];
                }
                else if (component.Type == ProfileComponentType.NON_CENTERING)
                {
                    // NON_CENTERING adds to the slot's previous output each frame, using a
                    // multiplier chosen by the sign of the raw input. An input held at 0.5 with
                    // MultiplierPos 2 adds 1 per frame until Limit stops it. The multiplier is
                    // therefore not applied again below.
                    processedInput = prevValues[componentIndex];
                    processedInput += Deadzone((input) + component.Offset, component.Deadzone) * (input > 0 ? component.MultiplierPos : component.MultiplierNeg);
                }
                // The deadzone applies before the math chain. For NON_CENTERING it applies a
                // second time, now to the running total.
                float outputValue = DoMaths(Deadzone(processedInput, component.Deadzone), component.Math);

                float realOut = outputValue;
                if (component.Type != ProfileComponentType.NON_CENTERING)
                {
                    // The sign of the result picks the multiplier: -4 with MultiplierNeg 0.5 gives
                    // -2.
                    realOut = ((outputValue > 0 ? component.MultiplierPos : component.MultiplierNeg) * outputValue);
                }
                // Smoothing is the blend factor from the last output toward the new value. The
                // stored value is taken before inversion, so smoothing and accumulation work in
                // the uninverted sign.
                float output = Helpers.Clamp(Helpers.Lerp(prevValues[componentIndex], realOut, component.Smoothing), component.Limit);
                prevValues[componentIndex] = output;
                if (component.Inverse) output *= -1;
                // Outputs add up, so several rows that target one Output_index sum into it.
                outputArray[component.Output_index] += output;

                componentOutput[componentIndex] = output;
            }
            componentIndex++;
        }

        /// <summary>
        /// The whole frame is built while holding the outputArray lock, so GetOutput never reads a
        /// half-built frame. The movement override and the controller calls happen after the lock
        /// is released.
        /// </summary>
        internal void CalculateOutput()
        {
            //Simple lock to avoid missread values
            lock (outputArray)
            {
                //Reset output values before calculations
                for (int i = 0; i < outputArray.Length; i++)
                {
                    outputArray[i] = 0.0f;
                }


                //Recalculate
                ObservableCollection<USBComponent> usbComponents = USBManager.Instance.Components;
                List<Profile_Component> genericComponents = profile.SelectedProfile().components;

                int totalComponents = genericComponents.Count + usbComponents.Count;

                // Any change in the number of game or USB rows replaces these arrays with zeroed
                // ones, which clears all smoothing, accumulation and spike history.
                if (prevValues.Length != totalComponents) prevValues = new float[totalComponents];
                if (componentOutput.Length != totalComponents) componentOutput = new float[totalComponents];
                if (spikeData.Length != totalComponents) spikeData = new SpikeData[totalComponents];
                if (prevRawValues.Length != totalComponents) prevRawValues = new float[totalComponents];

                if (profile.SelectedProfile() != null)
                {
                    int currentComponentIndex = 0;

                    // Outside a game, game rows are not evaluated, so they add nothing and their
                    // slots keep their last values.
                    if (MainWindow.Instance.InGame)
                    {
                        foreach (Profile_Component c in profile.SelectedProfile().components)
                        {
                            //Check for constant value
                            float input = c.Constant ? c.MultiplierPos : inputArray[c.Input_index];
                            CalculateComponent(c, input, ref currentComponentIndex);
                        }
                    }

                    //Calculate for USB
                    if (USBManager.Instance.Enabled)
                    {
                        // USB slots follow the game ones, in game or not.
                        currentComponentIndex = genericComponents.Count;
                        foreach (USBComponent c in usbComponents)
                        {
                            // A row whose controller is not connected is skipped but still takes
                            // its slot.
                            if (USBManager.Instance.Controllers.TryGetValue(c.UsbGuid, out JoystickView joystick))
                            {
                                float input = c.Constant ? c.MultiplierPos : USBManager.Instance.GetInputValue(c.UsbGuid, c.Input_index);
                                CalculateComponent(c, input, ref currentComponentIndex);
                            }
                            else currentComponentIndex++;
                        }                       
                    }

                    // Raw inputs are stored only after every row has run, so in the next pass the
                    // RELATIVE and spike checks compare against this pass. Constant game rows
                    // leave their slot alone.
                    for (int i = 0; i < genericComponents.Count; i++)
                    {
                        if (!genericComponents[i].Constant) prevRawValues[i] = inputArray[genericComponents[i].Input_index];
                    }

                    for (int i = 0; i < usbComponents.Count; i++)
                    {
                        prevRawValues[genericComponents.Count + i] = USBManager.Instance.GetInputValue(usbComponents[i].UsbGuid, usbComponents[i].Input_index);
                    }

                    outputArray[1] = Helpers.NormalizeAngle(outputArray[1]);
                    outputArray[2] = Helpers.NormalizeAngle(outputArray[2]);

                    // The buzzer value is held between 0 and 254 and forced to 0 whenever slot 4
                    // is 0. For example, 300 with slot 4 at 0 gives 0, and 300 with slot 4 at 2
                    // gives 254.
                    outputArray[3] = Helpers.ClampBetween(outputArray[3], 0.0f, 254.0f);
                    if (outputArray[4] == 0.0f)
                    {
                        outputArray[3] = 0.0f;
                    }

                    // The conversion to global yaw happens before anti-jump, so jump detection
                    // sees the converted yaw.
                    if (Settings.Instance.LocalToWorld)
                    {
                        Matrix3x3 m = new Matrix3x3(outputArray[0], outputArray[1], outputArray[2]);
                        outputArray[0] = (float)m.GetGlobalYaw();
                    }

                    float realYaw = outputArray[0];

                    // C# % keeps the dividend's sign, so the code folds the step to the shorter
                    // way round and then signs it. Going from 179 to -179: -358 % 360 is -358, its
                    // absolute value 358 folds to 2, and the sign is +1. Going from 0 to 90 with
                    // AntijumpValue 45 adds 90 to the offset, so the output stays at 0.
                    if (Settings.Instance.Antijump)
                    {
                        float delta = Math.Abs((realYaw - previousYaw) % 360);
                        if (delta > 180) delta = 360 - delta;

                        int sign = (((realYaw - previousYaw) >= 0 && (realYaw - previousYaw) <= 180) ||
                    ((realYaw - previousYaw) <= -180 && (realYaw - previousYaw) >= -360)) ? 1 : -1;
                        delta *= sign;

                        if (Math.Abs(delta) >= Settings.Instance.AntijumpValue)
                        {
                            yawOffset += delta;
                            Debug.WriteLine("YawJump new offset: " + yawOffset);
                        }

                        previousYaw = realYaw;
                    }

                    if (Settings.Instance.Antirollover.Roll)
                    {
                        outputArray[2] = AntiRollover(outputArray[2]);
                    }
                    if (Settings.Instance.Antirollover.Pitch)
                    {
                        outputArray[1] = AntiRollover(outputArray[1]);
                    }

                    // A reset requested through ResetYawOffset is applied on the next pass: the
                    // offset becomes the current yaw, so the yaw output reads 0 from that frame
                    // on.
                    if (resetyawFlag)
                    {
                        Debug.WriteLine("Reset yawOffset");
                        yawOffset = outputArray[0];
                        resetyawFlag = false;
                    }

                    // The offset keeps growing across detected jumps, and only a reset request
                    // rebases it.
                    outputArray[0] = realYaw - yawOffset;
                }

                
            }

            // Only the orientation is overridden. The buzzer and plug still come from the profile.
            if (OverrideMovement)
            {
                outputArray[0] = (float)overridePos.X;
                outputArray[1] = (float)overridePos.Y;
                outputArray[2] = (float)overridePos.Z;
            }
            

            controller.SetOrientation(outputArray[0], outputArray[1], outputArray[2]);
            controller.SetBuzzer((byte)outputArray[3], (byte)outputArray[4]);
            controller.SetPlug((byte)outputArray[5]);
        }

        //Resets output, shouldn't send updates if telemetry is running
        public void ResetOutputs()
        {
            if (!YawController.Instance.ShouldSendTelemetry && !MainWindow.Instance.InGame)
            {
                for (int i = 0; i < outputArray.Length; i++)
                {
                    outputArray[i] = 0.0f;
                }
                controller.SetOrientation(outputArray[0], outputArray[1], outputArray[2]);
                controller.SetBuzzer((byte)outputArray[3], (byte)outputArray[4]);
                controller.SetPlug((byte)outputArray[5]);
                YawController.Instance.SendData();
            }
        }

        /// <summary>
        /// All conditions must hold. A null or empty list passes. The exact base type reads the
        /// game input at OtherIndex, and USBComponentCondition reads the joystick. Any other
        /// derived type compares against 0. EQUAL is exact float equality, and operators not listed
        /// pass.
        /// </summary>
        bool DoConditions(ObservableCollection<ProfileCondition> conditions)
        {
            if (conditions == null) return true;

            foreach (ProfileCondition c in conditions)
            {
                Type conditionType = c.GetType();

                float conditionInput = 0;
                if (conditionType == typeof(ProfileCondition)) conditionInput = inputArray[c.OtherIndex];
                else if (conditionType == typeof(USBComponentCondition))
                {
                    USBComponentCondition uc = (USBComponentCondition)c;
                    conditionInput = USBManager.Instance.GetInputValue(uc.UsbGuid, uc.OtherIndex);
                }


                switch (c.ComponentCondition)
                {
                    case ConditionOperator.EQUAL:
                        {
                            if (conditionInput != c.Value) return false;
                            break;
                        }
                    case ConditionOperator.GREATER_THAN:
                        {
                            if (!(conditionInput > c.Value)) return false;
                            break;
                        }
                    case ConditionOperator.LESS_THAN:
                        {
                            if (!(conditionInput < c.Value)) return false;
                            break;
                        }
                }

            }
            return true;
        }

        /// <summary>
        /// Steps apply in list order, each taking the previous result: 3, then ADD with another
        /// input of 2, then POW gives 5 and then 25. Dividing by 0 leaves the value unchanged, and
        /// RECIPROCAL of 0 gives 0. Math.Sqrt of a negative value returns NaN.
        /// </summary>
        private float DoMaths(float inputValue, ObservableCollection<ProfileMath> math)
        {
            if (math == null) return inputValue;

            foreach (ProfileMath m in math)
            {
                Type mathType = m.GetType();
                float otherInput = 0;
                if (mathType == typeof(ProfileMath))
                { 
                    otherInput = inputArray[m.OtherInput];
                }
                else if (mathType == typeof(USBComponentMath))
                {
                    USBComponentMath um = (USBComponentMath)m;
                    otherInput = USBManager.Instance.GetInputValue(um.UsbGuid, um.OtherInput);
                }

                switch (m.MathType)
                {
                    case MathType.ADD:
                        {
                            inputValue += otherInput;
                            break;
                        }
                    case MathType.SUBTRACT:
                        {
                            inputValue -= otherInput;
                            break;
                        }
                    case MathType.MULTIPLY:
                        {
                            inputValue *= otherInput;
                            break;
                        }
                    case MathType.DIVIDE:
                        {
                            if (otherInput != 0) inputValue /= otherInput;
                            break;
                        }
                    case MathType.ABS:
                        {
                            inputValue = Math.Abs(inputValue);
                            break;
                        }
                    case MathType.POW:
                        {
                            inputValue = (float)Math.Pow(inputValue, 2);
                            break;
                        }
                    case MathType.SQRT:
                        {
                            inputValue = (float)Math.Sqrt(inputValue);
                            break;
                        }
                    case MathType.CLAMP:
                        {
                            inputValue = Helpers.Clamp(inputValue, otherInput);
                            break;
                        }
                    case MathType.RECIPROCAL:
                        {
                            inputValue = inputValue == 0 ? 0 : 1 / inputValue;
                            break;
                        }
                }
            }

            return inputValue;
        }

        /// <summary>
        /// Values strictly inside the band become 0, and others pass through unscaled. With a
        /// deadzone of 0.1, 0.05 gives 0 and 0.1 stays 0.1.
        /// </summary>
        private float Deadzone(float v, float deadzone)
        {
            if (Math.Abs(v) < deadzone)
            {
                return 0.0f;
            }
            return v;
        }

        /// <summary>
        /// Folds angles past ±90 back toward zero: 100 becomes 80, -100 becomes -80, and -90 stays
        /// -90.
        /// </summary>
        private float AntiRollover(float v)
        {
            if (v <= -90.0f) v = -90.0f - (v % 90.0f);
            if (v > 90.0f) v = 90.0f - (v % 90.0f);

            return v;
        }

        bool resetyawFlag = false;
        //Callible from DLLs, used to reset YawJump when teleporting far away
        public void ResetYawOffset()
        {
            resetyawFlag = true;
            if (YawController.Instance.SelectedDevice.State == Enums.DeviceState.STARTED)
            {
                Task.Run(() =>
                {
                    YawController.Instance.StopDevice(false);
                    Task.Delay(500).Wait();
                    YawController.Instance.StartDevice();
                });
            }
        }

        /// <summary>
        /// This changes only memory. SaveProfile is needed to keep the change.
        /// </summary>
        public void SetLEDEffect(LedEffect effect)
        {
            profile.SetSelectedEffect(effect);
        }

        public void SetProfile(List<Profile_Component> components)
        {
            profile.SetSelectedProfile(components);
        }

        /// <summary>
        /// Appends a "New profile" built from the plugin defaults and selects it, and Select writes
        /// the file.
        /// </summary>
        public void AddNewProfile(Profile p = null)
        {
            int newIndex = profile.Add("New profile", currentGame.DefaultProfile(), currentGame.DefaultLED());
            profile.Select(newIndex);
        }

        /// <summary>
        /// Overwrites the selected profile's rows and LED effect with the plugin defaults, keeps
        /// its name and saves.
        /// </summary>
        public void ResetProfile()
        {
            profile.SetSelectedProfile(currentGame.DefaultProfile());
            profile.SetSelectedEffect(currentGame.DefaultLED());
            SaveProfile();
        }

        /// <summary>
        /// Writes without type names, the same plain form that CreateProfileFromJSON reads back.
        /// </summary>
        public static string ToJSON(Profile profile)
        {
            return JsonConvert.SerializeObject(profile);
        }


        /// <summary>
        /// Switches to the game named in the imported profile, appends the profile to the current
        /// set, saves it and refreshes the axis view.
        /// </summary>
        internal void ImportProfile(string json)
        {
            var p = CreateProfileFromJSON(json);
            Debug.WriteLine("IMPORTING PROFILE FOR: " + p.GameName);
            MainWindow.Instance.SelectGame(p.GameName);
            profile.Add(p);
            SaveProfile();
            MainWindow.Instance.axis.Refresh();
        }

        /// <summary>
        /// Overwrites the file with a single unindented line. With Auto, type names are written
        /// wherever a value's type differs from its declared type. LoadProfile depends on the
        /// single-line form.
        /// </summary>
        public void SaveProfile(PluginProfiles profiles = null, string name = null)
        {              
            Debug.WriteLine("Saving profile for " + CurrentGameName);
            StreamWriter sw = new StreamWriter(ProfilePath(name));
            sw.WriteLine(JsonConvert.SerializeObject(profiles == null ? profile : profiles, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto
            }));
            sw.Close();
        }

        /// <summary>
        /// An out-of-range index is only logged, and the value is dropped.
        /// </summary>
        public void SetInput(int index, float value)
        {
            if (index >= inputArray.Length || index < 0)
            {
                Debug.WriteLine("Wrong ArrayIndex - " + index);
            }
            else
                inputArray[index] = value;
        }

        /// <summary>
        /// Never throws: any parse failure is logged and returns an empty "Default" profile with a
        /// new LedEffect.
        /// </summary>
        public static Profile CreateProfileFromJSON(string json)
        {
            try
            {

                return JsonConvert.DeserializeObject<Profile>(json);
            }
            catch (Exception err)
            {
                Debug.WriteLine(err);
                return new Profile("Default", new List<Profile_Component>(), new LedEffect());
            }
        }

        /// <summary>
        /// Takes the same lock, so a read waits while a CalculateOutput pass is running. The index
        /// is not bounds-checked.
        /// </summary>
        public float GetOutput(int index)
        {
            lock (outputArray)
            {
                return outputArray[index];
            }
        }

        /// <summary>
        /// An index at or past the end reads 0.
        /// </summary>
        public float GetInput(int index)
        {
            if (index < inputArray.Length) return inputArray[index];
            return 0f;
        }
        public int GetOutputLength() => outputArray.Length;
        public int GetInputLength() => inputArray.Length;
        public PluginProfiles GetProfiles() => profile;

        public Profile GetProfile() => profile.SelectedProfile();

        public string[] GetPluginInputNames() => currentPluginData;

        public LedEffect GetEffect() => profile.SelectedEffect();

        /// <summary>
        /// This is what a profile file holds: Json.NET writes the public fields profiles and
        /// selectedIndex. The accessors return null for an out-of-range selectedIndex, while the
        /// setters below index directly and need it in range.
        /// </summary>
        public class PluginProfiles
        {
            public List<Profile> profiles = new List<Profile>();
            public int selectedIndex = 0;


            public Profile SelectedProfile()
            {
                if (selectedIndex < 0 || selectedIndex >= profiles.Count) return null;
                return profiles[selectedIndex];
            }
            public LedEffect SelectedEffect()
            {
                if (selectedIndex < 0 || selectedIndex >= profiles.Count) return null;
                return profiles[selectedIndex].effects;
            }


            internal int Add(string name, List<Profile_Component> components, LedEffect ledEffect)
            {
                return Add(new Profile(name, components, ledEffect));
            }

            /// <summary>
            /// Returns the new profile's index. With select set, it also selects the profile, which
            /// saves the file. The three-argument overload never selects.
            /// </summary>
            internal int Add(Profile p, bool select = false)
            {
                Debug.WriteLine($"Added profile {p.Name} for {MainWindow.Instance?.SelectedName}");
                profiles.Add(p);
                if (select) Select(profiles.Count - 1);
                return (profiles.Count - 1);
            }

            internal void SetSelectedEffect(LedEffect effect)
            {
                profiles[selectedIndex].effects = effect;
            }

            internal void SetSelectedProfile(List<Profile_Component> components)
            {
                Debug.WriteLine("Overwriting profile " + selectedIndex);
                profiles[selectedIndex].components = components;
            }

            public void SetProfileName(string name)
            {
                profiles[selectedIndex].Name = name;

            }

            /// <summary>
            /// There is no range check. The choice is saved at once through
            /// ProfileManager.Instance, so a manager must exist.
            /// </summary>
            public void Select(int index)
            {
                Debug.WriteLine("Selected profile index: " + index);
                selectedIndex = index;
                ProfileManager.Instance.SaveProfile();
            }

            /// <summary>
            /// Always keeps at least one profile. With more than one, a valid index is removed and
            /// index 0 is selected and saved, even if the index was invalid.
            /// </summary>
            internal void Remove(int index)
            {
                if (profiles.Count > 1)
                {
                    if (index >= 0 && index < profiles.Count) profiles.RemoveAt(index);
                    Select(0);
                }
            }
        }
    }
}
