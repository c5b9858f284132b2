/*
 * Base region view model: it accepts every navigation request as a target and ignores arrival and
 * departure by default. KeepAlive is fixed at true and not overridable, so the region keeps the
 * instance.
 */
using Prism.Regions;
using Prism.Regions.Navigation;

namespace Core.FE.XAM.Prism.ViewModels.Prism;

public abstract class RegionViewModel : BaseViewModel, IRegionAware, IRegionMemberLifetime
{
	///<inheritdoc/>
	public virtual bool IsNavigationTarget([DisallowNull] INavigationContext navigationContext) => true;

	///<inheritdoc/>
	public virtual void OnNavigatedTo([DisallowNull] INavigationContext navigationContext)
	{}

	///<inheritdoc/>
	public virtual void OnNavigatedFrom([DisallowNull] INavigationContext navigationContext)
	{}

	///<inheritdoc/>
	public bool KeepAlive { get; } = true;
}
