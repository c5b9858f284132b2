/*
 * Prism platform initializer that adds only the non-background native services to the container
 * during Prism's type registration.
 */
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Extensions;
using StoreApp.IXVANO.Droid.Extensions;
using Prism.Ioc;

namespace StoreApp.IXVANO.Droid;

sealed class AndroidInitializer : Prism.IPlatformInitializer
{
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterNonBackgroundNativeServices();
    }
}
