using System;
using ValraRa.Base;
using Xunit;
using YawGEAPI;

namespace ValraRa.Tests
{
    /// <summary>
    /// Axis edits clones of the stored components and compares them with the online profile.
    /// </summary>
    public class ProfileComponentTests
    {
        /// <summary>
        /// One condition and one math entry, so clone tests can check that both lists are copied
        /// deeply.
        /// </summary>
        static Profile_Component Sample()
        {
            var c = new Profile_Component(1, 2, 0.5f) { Spikeflatter = new SpikeFlatter { Enabled = true, Limit = 3 } };
            c.Condition.Add(new ProfileCondition { OtherIndex = 0, ComponentCondition = ConditionOperator.GREATER_THAN, Value = 1 });
            c.Math.Add(new ProfileMath { OtherInput = 0, MathType = MathType.ADD });
            return c;
        }

        [Fact]
        public void CloneSharesNoListsAndEqualsOriginal()
        {
            var original = Sample();
            var clone = (Profile_Component)original.Clone();

            // Lists and their items must be new objects, or editing the clone would change the
            // stored component.
            Assert.NotSame(original.Condition, clone.Condition);
            Assert.NotSame(original.Condition[0], clone.Condition[0]);
            Assert.NotSame(original.Math, clone.Math);
            Assert.NotSame(original.Math[0], clone.Math[0]);
            Assert.Equal(original, clone);
            // Equal components must also give equal hash codes.
            Assert.Equal(original.GetHashCode(), clone.GetHashCode());
        }

        [Fact]
        public void EditedCloneNoLongerEqualsOriginal()
        {
            var original = Sample();
            var clone = (Profile_Component)original.Clone();

            clone.Condition[0].Value = 2;
            Assert.NotEqual(original, clone);
            // The edit went through the clone only, so the original still holds 1.
            Assert.Equal(1, original.Condition[0].Value);

            // A fresh clone, so this check does not rest on the earlier condition edit.
            clone = (Profile_Component)original.Clone();
            clone.Math.Add(new ProfileMath { MathType = MathType.ABS });
            Assert.NotEqual(original, clone);
            Assert.Single(original.Math);
        }

        [Fact]
        public void UsbRowsAlikeButForTheirControllerDiffer()
        {
            var row = new USBComponent(1, 2, 1, 1, 0, false, false, -1, 1) { UsbGuid = Guid.NewGuid() };
            var other = (USBComponent)row.Clone();
            Assert.Equal(row, other);

            other.UsbGuid = Guid.NewGuid();
            // Rows that match in everything but the controller GUID must differ; conditions and
            // maths compare it too.
            Assert.NotEqual(row, other);
            Assert.NotEqual(new USBComponentCondition { UsbGuid = Guid.NewGuid() }, new USBComponentCondition { UsbGuid = Guid.NewGuid() });
            Assert.NotEqual(new USBComponentMath { UsbGuid = Guid.NewGuid() }, new USBComponentMath { UsbGuid = Guid.NewGuid() });
        }

        [Fact]
        public void ConstantEqualsItsCopyWithAnotherInputIndex()
        {
            // For a constant, Input_index is left out of equality: index 0 and 9 compare equal
            // until Constant is false.
            var stored = new Profile_Component(0, 2, 0.5f, constant: true);
            var shown = (Profile_Component)stored.Clone();
            shown.Input_index = 9;
            Assert.Equal(stored, shown);

            stored.Constant = shown.Constant = false;
            Assert.NotEqual(stored, shown);
        }
    }
}
