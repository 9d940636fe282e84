// Stand-in for AutoCAD's colours: true colours and the AutoCAD Color Index (ACI) palette, computed here.
using System;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByColor,
        ByAci
    }

    public class Color
    {
        private short index;

        public ColorMethod ColorMethod { get; private set; }
        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }

        /// <summary>The colour's ACI index; for a true colour, the index of the nearest palette colour.</summary>
        public short ColorIndex
        {
            get
            {
                if (ColorMethod == ColorMethod.ByAci)
                {
                    return index;
                }
                short nearest = 1;
                int best = int.MaxValue;
                for (short i = 1; i < 256; i++)
                {
                    byte[] rgb = Palette(i);
                    int distance = (rgb[0] - Red) * (rgb[0] - Red) + (rgb[1] - Green) * (rgb[1] - Green) + (rgb[2] - Blue) * (rgb[2] - Blue);
                    if (distance < best)
                    {
                        best = distance;
                        nearest = i;
                    }
                }
                return nearest;
            }
        }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color { ColorMethod = ColorMethod.ByColor, Red = red, Green = green, Blue = blue };
        }

        public static Color FromColorIndex(ColorMethod method, short colorIndex)
        {
            byte[] rgb = Palette(colorIndex);
            return new Color { ColorMethod = method, index = colorIndex, Red = rgb[0], Green = rgb[1], Blue = rgb[2] };
        }

        /// <summary>
        /// 1 to 7 are red, yellow, green, cyan, blue, magenta and white; 8, 9 and 250 to 255 are greys; 10 to 249 are
        /// 24 hues 15 degrees apart, each in five shades, the odd indexes at half saturation.
        /// </summary>
        private static byte[] Palette(int i)
        {
            double hue = 0, saturation = 1, value = 1;
            if (i <= 7)
            {
                hue = (i - 1) * 60;
                saturation = i == 7 ? 0 : 1;
            }
            else if (i < 10 || i >= 250)
            {
                saturation = 0;
                value = i == 8 ? 0.5 : i == 9 ? 0.75 : 0.2 + (i - 250) * 0.16;
            }
            else
            {
                hue = (i / 10 - 1) * 15;
                value = new[] { 1, 0.65, 0.5, 0.3, 0.15 }[i % 10 / 2];
                saturation = i % 2 == 0 ? 1 : 0.5;
            }
            Func<int, byte> channel = n =>
            {
                double k = (n + hue / 60) % 6;
                return (byte)Math.Round(255 * value * (1 - saturation * Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1))));
            };
            return new[] { channel(5), channel(3), channel(1) };
        }
    }
}
