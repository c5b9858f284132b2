namespace Core.Enums
{
    /// <summary>
    /// The environment an app build targets.
    /// </summary>
    public enum BuildEnvironment
    {
        Dev = 0,

        QA = 1,

        Prod = 2
    }
}
