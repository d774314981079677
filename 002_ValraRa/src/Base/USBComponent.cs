using System;
using YawGEAPI;

namespace ValraRa.Base
{
    /// <summary>
    /// A profile component fed by a USB game controller: Input_index indexes USBManager.InputNames
    /// of the controller UsbGuid names. Newtonsoft builds it through the constructor and sets the
    /// remaining properties afterwards.
    /// </summary>
    public class USBComponent : Profile_Component
    {
        public Guid UsbGuid { get; set; }

        public USBComponent(int input, int output, float multiplierPos, float multiplierNeg, float offset, bool inverse, bool constant, float limit, float smoothing)
            : base(input, output, multiplierPos, multiplierNeg, offset, inverse, constant, limit, smoothing)
        {
        }

        public override bool Equals(object obj) => base.Equals(obj) && UsbGuid == ((USBComponent)obj).UsbGuid;

        public override int GetHashCode() => base.GetHashCode();
    }

    /// <summary>
    /// A condition whose OtherIndex reads an input of the controller UsbGuid.
    /// </summary>
    public class USBComponentCondition : ProfileCondition
    {
        public Guid UsbGuid { get; set; }

        public override bool Equals(object obj) => base.Equals(obj) && UsbGuid == ((USBComponentCondition)obj).UsbGuid;

        public override int GetHashCode() => base.GetHashCode();
    }

    /// <summary>
    /// A maths step whose OtherInput reads an input of the controller UsbGuid.
    /// </summary>
    public class USBComponentMath : ProfileMath
    {
        public Guid UsbGuid { get; set; }

        public override bool Equals(object obj) => base.Equals(obj) && UsbGuid == ((USBComponentMath)obj).UsbGuid;

        public override int GetHashCode() => base.GetHashCode();
    }
}
