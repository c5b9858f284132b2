/*
 * Turns an object into string key-value pairs; the dictionary is declared never null, even for a
 * null object.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Core.Utilities.Abstractions.Interfaces
{
    public interface IDictionarySerializer
    {
        [return: NotNull]
        IDictionary<string, string> SerializeObject<T>([AllowNull] T objectToSerialize);
    }
}
