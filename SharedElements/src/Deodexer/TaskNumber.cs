using System.ComponentModel;

namespace SharedElements.Deodexer
{
    /// <summary>
    /// How many files the deodexer works on at once; each value is that number.
    /// </summary>
    public enum TaskNumber
    {
        [Description("1 thread")]
        One = 1,
        [Description("2 threads")]
        Two = 2,
        [Description("3 threads")]
        Three = 3,
        [Description("4 threads")]
        Four = 4,
        [Description("6 threads")]
        Six = 6,
        [Description("8 threads")]
        Eight = 8,
        [Description("12 threads")]
        Twelve = 12,
        [Description("16 threads")]
        Sixteen = 16
    }
}
