/*
 * Holds an LED animation as an observable list of colours that can be edited; each colour's three
 * byte channels are set once by its constructor and cannot change.
 */
using System.Collections.ObjectModel;

namespace YawGEAPI
{
    /// <summary>
    /// An LED animation: each colour is one frame.
    /// </summary>
    public class LedEffect
    {
        public ObservableCollection<YawColor> Colors { get; set; } = new ObservableCollection<YawColor>();

        public LedEffect()
        {
        }
    }

    /// <summary>
    /// To change a frame, replace its colour in Colors.
    /// </summary>
    public class YawColor
    {
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public YawColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }
    }
}
