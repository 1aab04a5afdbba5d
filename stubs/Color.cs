/*
 * Stand-in for WPF's System.Windows.Media.Color, since WPF does not run on these machines: the
 * four channels, FromArgb, FromRgb and ToString as "#AARRGGBB" the way WPF prints a colour.
 */
namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        public static Color FromRgb(byte r, byte g, byte b) => FromArgb(255, r, g, b);

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
}
