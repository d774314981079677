/*
 * Checks that a profile survives a round trip through ProfileManager.ToJSON and
 * CreateProfileFromJSON with its name, game name and components intact, and that text which cannot
 * be parsed gives back an empty profile named Default.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using YawGEAPI;

namespace ValraRa.Tests
{
    /// <summary>
    /// A profile is exported with ProfileManager.ToJSON and imported with CreateProfileFromJSON.
    /// </summary>
    public class ProfileExportTests
    {
        [Fact]
        public void ExportedProfileImportsWithItsComponents()
        {
            // This component sets a type, a spike flatter, a condition and a math entry on top of
            // the constructor arguments, so the round trip also covers these nested members.
            var c = new Profile_Component(3, 1, 2.5f, 0.5f, 1, true, false, 40, 0.3f) { Type = ProfileComponentType.RELATIVE, Spikeflatter = new SpikeFlatter { Enabled = true, Limit = 3, Strength = 0.25f } };
            c.Condition.Add(new ProfileCondition { OtherIndex = 2, ComponentCondition = ConditionOperator.GREATER_THAN, Value = 5 });
            c.Math.Add(new ProfileMath { OtherInput = 4, MathType = MathType.MULTIPLY });
            var profile = new Profile("Race", new List<Profile_Component> { c, new Profile_Component(0, 0, 1) }, new LedEffect()) { GameName = "Some game" };

            Profile imported = ProfileManager.CreateProfileFromJSON(ProfileManager.ToJSON(profile));

            Assert.Equal("Race", imported.Name);
            Assert.Equal("Some game", imported.GameName);
            // SequenceEqual compares the two lists pairwise in order using the components' Equals,
            // so this passes only as far as that equality compares the fields set above.
            Assert.True(profile.components.SequenceEqual(imported.components));
        }

        [Fact]
        public void TextThatIsNoProfileGivesEmptyDefault()
        {
            // The text is not JSON, and the call is expected to return a fallback profile rather
            // than throw.
            Profile imported = ProfileManager.CreateProfileFromJSON("not a profile");

            Assert.Equal("Default", imported.Name);
            Assert.Empty(imported.components);
        }
    }
}
