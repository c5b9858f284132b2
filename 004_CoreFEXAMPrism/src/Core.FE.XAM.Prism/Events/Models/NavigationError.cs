/*
 * Plain data holder describing a failed navigation: the target URI, its optional parameters and
 * the exception that was raised.
 */
namespace Core.FE.XAM.Prism.Events.Models;
internal sealed class NavigationError : INavigationError
{
    [NotNull]
    public string NavigationUri { get; [param: DisallowNull] set; } = null!;

    [MaybeNull, AllowNull]
    public INavigationParameters Parameters { get; set; }

    [NotNull]
    public Exception Exception { get; [param: DisallowNull] set; } = null!;
}
