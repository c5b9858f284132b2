using System.ComponentModel;

namespace Core.Enums
{
    /// <summary>
    /// The languages the apps support; the description is the two-letter ISO code.
    /// </summary>
    public enum Language
    {
        [Description("en")]
        Default = 0,

        [Description("en")]
        English = Default,

        [Description("ar")]
        Arabic = 1
    }
}
