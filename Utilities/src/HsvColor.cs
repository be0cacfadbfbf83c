/*
 * Converts colours between WPF RGB Color values and hue, saturation and value, with hue in degrees
 * and saturation and value as fractions from 0 to 1. The instance members forward to the static
 * FromRgb and ToRgb. ToRgb clamps S and V and splits the hue into six 60-degree sectors to pick
 * each channel.
 */
using System;
using System.Windows.Media;

namespace Utilities
{
    /// <summary>
    /// Basic HSV color class.
    /// </summary>
    public class HsvColor
    {
        public double H { get; set; }
        public double S { get; set; }
        public double V { get; set; }

        public HsvColor()
        {
        }

        public HsvColor(double h, double s, double v)
        {
            H = h; S = s; V = v;
        }

        public Color ToRgb()
        {
            return ToRgb(H, S, V);
        }

        public static HsvColor FromRgb(Color rgb)
        {
            return FromRgb(rgb.R, rgb.G, rgb.B);
        }

        /// <summary>
        /// RGB to HSV conversion.
        /// </summary>
        /// <param name="r">The red.</param>
        /// <param name="g">The green.</param>
        /// <param name="b">The blue.</param>
        /// <returns></returns>
        public static HsvColor FromRgb(int r, int g, int b)
        {
            double delta, min;
            double h = 0, s, v;

            // The channels stay on the 0..255 scale; only V is divided by 255 on return, and S is
            // a ratio, so it needs no scaling.
            min = Math.Min(Math.Min(r, g), b);
            v = Math.Max(Math.Max(r, g), b);
            delta = v - min;

            // Black has no spread to measure, so S is set to 0 instead of dividing by zero.
            if (v != 0)
                s = delta / v;
            else
            {
                s = 0;
            }

            if (s == 0)
            {
                h = 0;
            }
            else
            {
                // The sector offsets are 0, 2 and 4 for a red, green or blue maximum. For
                // (0,0,255), h = 4 + 0, and 4 × 60 = 240.
                if (r == v)
                    h = (g - b) / delta;
                else if (g == v)
                    h = 2 + (b - r) / delta;
                else if (b == v)
                    h = 4 + (r - g) / delta;

                h *= 60;
                // A red maximum with blue above green gives a negative angle, which is moved into
                // 0..360.
                if (h < 0)
                    h = h + 360;
            }

            return new HsvColor(h, s, v / 255);
        }

        /// <summary>
        /// HSV to RGB conversion, converts Hue Saturation Value to Red Green Blue.
        /// </summary>
        /// <param name="h"></param>
        /// <param name="s"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Color ToRgb(double h, double s, double v)
        {
            if (v < 0)
                v = 0;
            else if (v > 1)
                v = 1;
            if (s > 1)
                s = 1;
            else if (s < 0)
                s = 0;

            double r, g, b;

            if (s == 0)
            {
                r = v;
                g = v;
                b = v;
            }
            else
            {
                // 360 is mapped to 0, so that no sector 6 arises; other hues become sector units.
                if (h == 360)
                    h = 0;
                else
                    h = h / 60;

                // i selects the sector, f is the position within it, and p, q and t are the low,
                // falling and rising channel levels. For h=240, s=1, v=1: i=4, f=0, p=t=0, so the
                // result is (0,0,255).
                var i = (int)Math.Truncate(h);
                var f = h - i;
                var p = v * (1 - s);
                var q = v * (1 - (s * f));
                var t = v * (1 - (s * (1 - f)));

                switch (i)
                {
                    case 0:
                        r = v;
                        g = t;
                        b = p;
                        break;
                    case 1:
                        r = q;
                        g = v;
                        b = p;
                        break;
                    case 2:
                        r = p;
                        g = v;
                        b = t;
                        break;
                    case 3:
                        r = p;
                        g = q;
                        b = v;
                        break;
                    case 4:
                        r = t;
                        g = p;
                        b = v;
                        break;
                    // Sector 5 lands here, and so does any hue that gives an i outside 0..4, such
                    // as a negative hue or one above 360.
                    default:
                        r = v;
                        g = p;
                        b = q;
                        break;
                }
            }
            // Each channel is truncated to a byte, not rounded.
            return Color.FromArgb(255, (byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }
    }
}
