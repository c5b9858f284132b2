namespace StoreApp.Forms.Constants
{
    /// <summary>
    /// Glyphs of the Font Awesome solid font (registered as "FAS").
    /// </summary>
    public static class IconFont
    {
        public const string Trash = "\uf1f8";
    }
}
