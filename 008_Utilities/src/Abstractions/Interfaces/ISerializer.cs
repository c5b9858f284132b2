/*
 * Turns an object into text in the format that SerializationMimeType names; both the text and the
 * MIME type are declared never null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Core.Utilities.Abstractions.Interfaces
{
    public interface ISerializer
    {
        string SerializationMimeType
        {
            [return: NotNull]
            get;
        }

        [return: NotNull]
        string SerializeObject<T>([AllowNull] T objectToSerialize);
    }
}
