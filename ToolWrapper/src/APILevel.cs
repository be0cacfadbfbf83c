/*
 * Maps Android API level numbers to named enum members, each labelled with a readable release name
 * through a Description attribute from System.ComponentModel. The numbering has gaps: 1, 2, 21 and
 * 22 have no members.
 */
using System.ComponentModel;

namespace ToolWrapper
{
    /// <summary>
    /// API Levels
    /// </summary>
    public enum APILevel
    {
        /// <summary>
        /// Each member's value is its numeric API level, so casting 19 to APILevel gives Kitkat;
        /// the Description text is metadata only and does not affect the value.
        /// </summary>
        [Description("1.5 Cupcake")]
        Cupcake = 3,
        [Description("1.6 Donut")]
        Donut = 4,
        [Description("2.0 Eclair")]
        Eclair = 5,
        [Description("2.0.1 Eclair")]
        Eclair01 = 6,
        [Description("2.1.x Eclair")]
        EclairMR1 = 7,
        [Description("2.2.x Froyo")]
        Froyo = 8,
        [Description("2.3, 2.3.1, 2.3.2 Gingerbread")]
        Gingerbread = 9,
        [Description("2.3.3, 2.3.4 Gingerbread")]
        GingerbreadMR1 = 10,
        [Description("3.0.x Honeycomb")]
        Honeycomb = 11,
        [Description("3.1.x Honeycomb")]
        HoneycombMR1 = 12,
        [Description("3.2 Honeycomb")]
        HoneycombMR2 = 13,
        [Description("4.0, 4.0.1, 4.0.2 Ice Cream Sandwich")]
        IceCreamSandwich = 14,
        [Description("4.0.3, 4.0.4 Ice Cream Sandwich")]
        IceCreamSandwichMR1 = 15,
        [Description("4.1, 4.1.1 Jelly Bean")]
        JellyBean = 16,
        [Description("4.2, 4.2.2 JellyBean")]
        JellyBeanMR1 = 17,
        [Description("4.3 JellyBean")]
        JellyBeanMR2 = 18,
        [Description("4.4 KitKat")]
        Kitkat = 19,
        /// <summary>
        /// API 20 has a placeholder label rather than a release name.
        /// </summary>
        [Description("Template for API 20")]
        Template = 20,
        /// <summary>
        /// Casting 21 or 22 to APILevel gives an unnamed value, and Enum.IsDefined returns false
        /// for it.
        /// </summary>
        [Description("6.0 Marshmallow")]
        Android6 = 23,
    }
}
