using System.ComponentModel;

namespace Core.Enums
{
    /// <summary>
    /// Request content types; the description is the MIME type.
    /// </summary>
    public enum ContentType
    {
        [Description("application/x-www-form-urlencoded")]
        UrlEncoded = 0
    }
}
