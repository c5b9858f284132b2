namespace StoreApp.Forms.Views.Layouts
{
    /// <summary>
    /// How <see cref="UniformGrid"/> fills its cells: row by row (<see cref="Horizontal"/>), column by column (<see cref="Vertical"/>),
    /// or as the set rows and columns decide (<see cref="Auto"/>).
    /// </summary>
    public enum UniformGridOrientation
    {
        Auto,
        Horizontal,
        Vertical
    }
}
