/*
 * Declares an internal RequiresPreviewFeaturesAttribute that can mark almost any code element. It
 * carries an optional message from the constructor and a settable Url, and both stay null when
 * unset.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.Versioning
{
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
    internal sealed class RequiresPreviewFeaturesAttribute : Attribute
    {
        public RequiresPreviewFeaturesAttribute()
        {
        }

        public RequiresPreviewFeaturesAttribute(string? message)
        {
            Message = message;
        }

        public string? Message { get; }
        /// <summary>
        /// Url is the only member that can change after construction.
        /// </summary>
        public string? Url { get; set; }
    }
}
