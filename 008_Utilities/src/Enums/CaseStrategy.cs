namespace Core.Enums
{
    /// <summary>
    /// How property names are cased on the wire (JSON bodies, query strings, cache-key parameters).
    /// </summary>
    public enum CaseStrategy
    {
        /// <summary>The names are sent as declared (PascalCase in C#).</summary>
        NoChange = 0,

        /// <summary>Same as <see cref="NoChange"/> (name used by the query-string serializer).</summary>
        UnchangedPascalCase = NoChange,

        /// <summary>Same as <see cref="NoChange"/> (name used by the white-label server managers).</summary>
        Keep = NoChange,

        CamelCase = 1,

        PascalCase = 2,

        SnakeCase = 3,

        KebabCase = 4
    }
}
