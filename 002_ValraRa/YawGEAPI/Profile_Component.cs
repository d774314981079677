using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace YawGEAPI
{
    /// <summary>
    /// Maps one input to one output: offset, deadzone, maths, multiplier, smoothing and limit, in
    /// that order. A constant component adds MultiplierPos to its output instead of reading an input.
    /// Equality compares values, including the spike flatter, conditions and maths.
    /// </summary>
    public class Profile_Component : ICloneable
    {
        public bool Enabled { get; set; } = true;
        public bool Constant { get; set; }
        public bool Inverse { get; set; }
        public int Input_index { get; set; }
        public int Output_index { get; set; }
        public float MultiplierPos { get; set; }
        public float MultiplierNeg { get; set; }
        public float Offset { get; set; }
        public float Deadzone { get; set; }

        /// <summary>
        /// The Lerp factor toward the new value each frame; 1 means no smoothing.
        /// </summary>
        public float Smoothing { get; set; }

        /// <summary>
        /// The largest output size; -1 (any value below 0) means no limit.
        /// </summary>
        public float Limit { get; set; }

        public ProfileComponentType Type { get; set; }

        /// <summary>
        /// Null when the component has no spike flatter.
        /// </summary>
        public SpikeFlatter Spikeflatter { get; set; }

        /// <summary>
        /// All must hold for the component to run.
        /// </summary>
        public ObservableCollection<ProfileCondition> Condition { get; set; } = new ObservableCollection<ProfileCondition>();

        /// <summary>
        /// Applied in list order.
        /// </summary>
        public ObservableCollection<ProfileMath> Math { get; set; } = new ObservableCollection<ProfileMath>();

        public Profile_Component(int input, int output, float multiplierPos, float multiplierNeg = 1, float offset = 0, bool inverse = false, bool constant = false, float limit = -1, float smoothing = 1)
        {
            Input_index = input;
            Output_index = output;
            MultiplierPos = multiplierPos;
            MultiplierNeg = multiplierNeg;
            Offset = offset;
            Inverse = inverse;
            Constant = constant;
            Limit = limit;
            Smoothing = smoothing;
        }

        /// <summary>
        /// A deep copy of the same runtime type: a subclass keeps its own fields, and the conditions,
        /// maths and spike flatter are copied too.
        /// </summary>
        public object Clone()
        {
            var c = (Profile_Component)MemberwiseClone();
            c.Spikeflatter = Spikeflatter?.Clone();
            c.Condition = new ObservableCollection<ProfileCondition>(Condition.Select(x => x.Clone()));
            c.Math = new ObservableCollection<ProfileMath>(Math.Select(x => x.Clone()));
            return c;
        }

        public override bool Equals(object obj)
        {
            return obj is Profile_Component c && c.GetType() == GetType()
                && Enabled == c.Enabled && Constant == c.Constant && Inverse == c.Inverse
                // A constant's input index carries no value.
                && (Input_index == c.Input_index || Constant && c.Constant) && Output_index == c.Output_index
                && MultiplierPos == c.MultiplierPos && MultiplierNeg == c.MultiplierNeg
                && Offset == c.Offset && Deadzone == c.Deadzone && Smoothing == c.Smoothing
                && Limit == c.Limit && Type == c.Type && Equals(Spikeflatter, c.Spikeflatter)
                && Condition.SequenceEqual(c.Condition) && Math.SequenceEqual(c.Math);
        }

        /// <summary>
        /// Every value is editable while the component sits in bound collections, so the hash
        /// rests on the type alone and stays the same when a value changes.
        /// </summary>
        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }
    }

    /// <summary>
    /// Holds back a jump bigger than Limit and blends from it back to the input, by Strength per frame.
    /// </summary>
    public class SpikeFlatter
    {
        public bool Enabled { get; set; }
        public float Limit { get; set; }
        public float Strength { get; set; }

        public SpikeFlatter Clone() => (SpikeFlatter)MemberwiseClone();

        public override bool Equals(object obj) =>
            obj is SpikeFlatter s && Enabled == s.Enabled && Limit == s.Limit && Strength == s.Strength;

        public override int GetHashCode() => HashCode.Combine(Enabled, Limit, Strength);
    }

    /// <summary>
    /// Lets a component run only while the input at OtherIndex compares with Value as
    /// ComponentCondition says.
    /// </summary>
    public class ProfileCondition
    {
        public int OtherIndex { get; set; }
        public ConditionOperator ComponentCondition { get; set; }
        public float Value { get; set; }

        /// <summary>
        /// A copy of the same runtime type.
        /// </summary>
        public ProfileCondition Clone() => (ProfileCondition)MemberwiseClone();

        public override bool Equals(object obj) =>
            obj is ProfileCondition c && c.GetType() == GetType()
            && OtherIndex == c.OtherIndex && ComponentCondition == c.ComponentCondition && Value == c.Value;

        public override int GetHashCode() => HashCode.Combine(OtherIndex, ComponentCondition, Value);
    }

    /// <summary>
    /// One maths step; OtherInput is read only by the types that need a second input.
    /// </summary>
    public class ProfileMath
    {
        public int OtherInput { get; set; }
        public MathType MathType { get; set; }

        /// <summary>
        /// A copy of the same runtime type.
        /// </summary>
        public ProfileMath Clone() => (ProfileMath)MemberwiseClone();

        public override bool Equals(object obj) =>
            obj is ProfileMath m && m.GetType() == GetType() && OtherInput == m.OtherInput && MathType == m.MathType;

        public override int GetHashCode() => HashCode.Combine(OtherInput, MathType);
    }
}
