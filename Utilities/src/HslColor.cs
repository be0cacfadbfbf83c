/*
 * Converts colours between WPF RGB Color values and hue, saturation and lightness, with hue in
 * degrees and saturation and lightness as fractions from 0 to 1. The instance members only forward
 * to the two static conversions: FromRgb fills a new HslColor from 0–255 channels, and ToRgb turns
 * H, S and L back into an opaque Color. ToRgb clamps S and L but not H, and leaves the wrapping of
 * each channel's hue offset to Hue_2_RGB.
 */
using System;
using System.Windows.Media;

namespace Utilities
{
    /// <summary>
    /// Basic HSL color class.
    /// </summary>
    public class HslColor
    {
        /// <summary>
        /// Hue in degrees, from 0 to 360 as FromRgb produces it; S and L are fractions from 0 to 1.
        /// </summary>
        public double H { get; set; }
        public double S { get; set; }
        public double L { get; set; }

        public HslColor()
        {
        }

        public HslColor(double h, double s, double l)
        {
            H = h; S = s; L = l;
        }

        public Color ToRgb()
        {
            return ToRgb(H, S, L);
        }

        public static HslColor FromRgb(Color rgb)
        {
            return FromRgb(rgb.R, rgb.G, rgb.B);
        }

        /// <summary>
        /// RGB to HSL conversion, converts Red Green Blue to Hue Saturation Lightness.
        /// </summary>
        /// <param name="r">The red.</param>
        /// <param name="g">The green.</param>
        /// <param name="b">The blue.</param>
        /// <returns></returns>
        public static HslColor FromRgb(int r, int g, int b)
        {
            var hslColor = new HslColor();

            double rNorm = (double)r / 255;
            double gNorm = (double)g / 255;
            double bNorm = (double)b / 255;

            double max = Math.Max(rNorm, Math.Max(gNorm, bNorm));
            double min = Math.Min(rNorm, Math.Min(gNorm, bNorm));
            double delta = max - min;

            // Lightness is the midpoint of the strongest and weakest normalised channel; equal
            // channels are a grey with no hue or saturation.
            hslColor.L = (max + min) / 2;

            if (max == min)
            {
                hslColor.S = 0;
                hslColor.H = 0;
            }
            else
            {
                // The spread is divided by the sum at or below half lightness, and by 2 minus the
                // sum above it, so S stays within 0..1. Neither divisor can be zero here, because
                // max is greater than min.
                hslColor.S = (hslColor.L > 0.5) ? (max - min) / (2 - max - min) : (max - min) / (max + min);

                // Each delta measures how far a channel sits below the maximum, in sixths of a
                // turn, offset by half. For pure red (255,0,0), deltaG and deltaB are both 2/3, so
                // h = deltaB - deltaG = 0.
                double deltaR = (((max - rNorm) / 6) + (delta / 2)) / delta;
                double deltaG = (((max - gNorm) / 6) + (delta / 2)) / delta;
                double deltaB = (((max - bNorm) / 6) + (delta / 2)) / delta;
                double h = 0;

                if (rNorm == max)
                {
                    h = deltaB - deltaG;
                }
                else if (gNorm == max)
                {
                    h = (1.0 / 3) + deltaR - deltaB;
                }
                else if (bNorm == max)
                {
                    h = (2.0 / 3) + deltaG - deltaR;
                }

                // The hue is kept as a fraction of a turn, wrapped once into 0..1, then scaled to
                // degrees.
                if (h < 0) h++;
                else if (h > 1) h--;

                hslColor.H = 360 * h;
            }

            return hslColor;
        }

        /// <summary>
        /// HSL to RGB conversion, converts Hue Saturation Lightness to Red Green Blue.
        /// </summary>
        /// <param name="h"></param>
        /// <param name="s"></param>
        /// <param name="l"></param>
        /// <returns></returns>
        public static Color ToRgb(double h, double s, double l)
        {
            if (l < 0)
                l = 0;
            else if (l > 1)
                l = 1;
            if (s < 0)
                s = 0;
            else if (s > 1)
                s = 1;

            byte r, g, b;

            if (s == 0)
            {
                // The byte cast truncates rather than rounds, so l = 0.5 gives 127.
                r = (byte)(l * 255);
                g = (byte)(l * 255);
                b = (byte)(l * 255);
            }
            else
            {
                double t2;

                // t2 is the brightest channel value and t1 the darkest, placed symmetrically
                // around l.
                if (l < 0.5)
                    t2 = l * (1 + s);
                else
                    t2 = l + s - s * l;
                double t1 = 2 * l - t2;
                // Red samples the hue a third of a turn ahead and blue a third behind. For h=0,
                // s=1, l=0.5: t2=1, t1=0, so red gets 1 and green and blue get 0, giving
                // (255,0,0).
                double t3R = h / 360 + 1 / 3.0;
                double t3G = h / 360;
                double t3B = h / 360 - 1 / 3.0;

                r = (byte)(255 * Hue_2_RGB(t1, t2, t3R));
                g = (byte)(255 * Hue_2_RGB(t1, t2, t3G));
                b = (byte)(255 * Hue_2_RGB(t1, t2, t3B));
            }

            return Color.FromArgb(255, r, g, b);
        }

        /// <summary>
        /// Piecewise ramp over one turn: it rises from v1 to v2 in the first sixth, holds v2 until
        /// half, falls back to v1 by two thirds, then stays at v1. vH is shifted by at most one
        /// whole turn.
        /// </summary>
        private static double Hue_2_RGB(double v1, double v2, double vH)
        {
            if (vH < 0) vH += 1;
            if (vH > 1) vH -= 1;
            if (6 * vH < 1) return v1 + (v2 - v1) * 6 * vH;
            if (2 * vH < 1) return v2;
            if (3 * vH < 2) return v1 + (v2 - v1) * ((2 / 3.0 - vH) * 6);
            return v1;
        }
    }
}
