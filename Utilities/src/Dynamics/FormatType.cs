/*
 * Declares two format choices, Xml and Json, with the values 0 and 1.
 */
namespace Utilities.Dynamics
{
    public enum FormatType
    {
        Xml,
        Json
    }
}
