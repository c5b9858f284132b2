/*
 * Newtonsoft.Json naming strategy that Pascalizes property names, falling back to the original
 * name whenever Pascalize yields null.
 */
using System.Diagnostics.CodeAnalysis;
using Core.Extensions;
using Newtonsoft.Json.Serialization;

namespace Core.FE.Json
{
    public sealed class PascalCaseNamingStrategy : NamingStrategy
    {
        [return: NotNull]
        protected override string ResolvePropertyName
        (
            [DisallowNull]
            [NotNull]
            string name
        ) =>
            name.Pascalize() ?? name;
    }
}
