namespace Core.FE.XAM.Prism.Shared.Extensions;

public static class JavaObjectExtensions
{
    /// <summary>Whether a Java peer is missing (a null reference from the Java side).</summary>
    public static bool IsNull(this Java.Lang.Object? value) => value is null;
}
