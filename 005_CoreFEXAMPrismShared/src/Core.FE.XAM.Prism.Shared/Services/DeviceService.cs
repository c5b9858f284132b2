using System;
using Prism.AppModel;
using Prism.Services;
using Xamarin.Forms;

namespace Core.FE.XAM.Prism.Shared.Services
{
    /// <summary>The platform the app runs on, as Xamarin.Forms reports it.</summary>
    public sealed class DeviceService : IDeviceService
    {
        public RuntimePlatform RuntimePlatform =>
            Enum.TryParse(Device.RuntimePlatform, true, out RuntimePlatform platform) ? platform : RuntimePlatform.Unknown;

        public string DeviceRuntimePlatform => Device.RuntimePlatform;
    }
}
