/*
 * Turns an object into a query string, declared never null, even for null input.
 */
using System.Diagnostics.CodeAnalysis;

namespace Core.Utilities.Abstractions.Interfaces
{
    public interface IQueryStringSerializer
    {
        [return: NotNull]
        string SerializeObject<T>([AllowNull] T objectToSerialize);
    }
}
