using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Extensions;
using StoreApp.IXVANO.Droid.Extensions;
using Prism.Ioc;
using Prism.Logging;

namespace StoreApp.IXVANO.Droid;

sealed class AndroidInitializer : Prism.IPlatformInitializer
{
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterNonBackgroundNativeServices();
    }
}
