/*
 * Saves a USBManager holding one component, with a condition and a math entry tied to a Guid, into
 * a temporary APPDATA_PATH. A second USBManager is then created and checked to load the same
 * component and Enabled flag. The Guid must come back on the component and on its condition and
 * math entries, which must keep their USB-specific types.
 */
using System;
using System.IO;
using ValraRa.Base;
using Xunit;
using YawGEAPI;

namespace ValraRa.Tests
{
    /// <summary>
    /// The USB components are saved under Program.APPDATA_PATH and loaded by the next USBManager.
    /// </summary>
    [Collection("AppData")]
    public class USBManagerTests
    {
        [Fact]
        public void SavedComponentsLoadWithTheirUsbTypes()
        {
            string saved = Program.APPDATA_PATH;
            Program.APPDATA_PATH = Directory.CreateTempSubdirectory("ValraRa-usb").FullName;
            try
            {
                // The polling thread reads Settings.Instance.UsbFrequency.
                if (Settings.Instance == null) new Settings();
                Guid guid = Guid.NewGuid();
                var c = new USBComponent(2, 1, 1.5f, 1, 0, false, false, 20, 1) { UsbGuid = guid };
                c.Condition.Add(new USBComponentCondition { UsbGuid = guid, OtherIndex = 9, ComponentCondition = ConditionOperator.EQUAL, Value = 1 });
                c.Math.Add(new USBComponentMath { UsbGuid = guid, OtherInput = 3, MathType = MathType.ADD });
                // Enabled is set on the first manager so the test can check that the flag is
                // written and read back as well.
                var first = new USBManager { Enabled = true };
                first.Components.Add(c);
                first.Save();

                var second = new USBManager();

                // Assert.Single fails unless exactly one component is loaded, so a save that
                // duplicated or lost the entry is caught.
                USBComponent loaded = Assert.Single(second.Components);
                Assert.True(second.Enabled);
                Assert.Equal(c, loaded);
                Assert.Equal(guid, loaded.UsbGuid);
                // IsType demands the exact USB subclass, so an entry loaded as a plain base
                // condition would fail here even before the Guid check.
                Assert.Equal(guid, Assert.IsType<USBComponentCondition>(loaded.Condition[0]).UsbGuid);
                Assert.Equal(guid, Assert.IsType<USBComponentMath>(loaded.Math[0]).UsbGuid);
            }
            finally
            {
                // Runs even when an assertion fails, removing the temp directory and restoring the
                // shared path for other tests.
                Directory.Delete(Program.APPDATA_PATH, true);
                Program.APPDATA_PATH = saved;
            }
        }
    }
}
