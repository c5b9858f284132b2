/*
 * Turns JSON text or a stream into a T; DeserializationMimeType, declared never null, names the
 * format it reads.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Core.Utilities.Abstractions.Interfaces
{
    public interface IDeserializer
    {
        string DeserializationMimeType
        {
            [return: NotNull]
            get;
        }

        T DeserializeObject<T>([AllowNull] string jsonString);

        T DeserializeObject<T>([AllowNull] Stream jsonStream);
    }
}
