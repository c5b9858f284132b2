/*
 * Newtonsoft.Json naming strategy that returns each property name exactly as given, applying no
 * casing change.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Serialization;

namespace Core.FE.Json
{
    public sealed class NoChangeNamingStrategy : NamingStrategy
    {
        [return: NotNull]
        protected override string ResolvePropertyName
        (
            [DisallowNull]
            [NotNull]
            string name
        ) =>
            name;
    }
}
