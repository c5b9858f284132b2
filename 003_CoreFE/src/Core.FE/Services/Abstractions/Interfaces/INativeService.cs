/*
 * Contract for device and platform details and actions. It returns the serial number, IMEI, device
 * id and app identifier as non-null strings, plus the status bar height. It can also close the
 * app, hide the keyboard, open the store and fetch store links.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Core.FE.Services.Abstractions.Interfaces
{
    public interface INativeService
    {
        string SerialNumber
        {
            [return: NotNull]
            get;
        }

        string Imei
        {
            [return: NotNull]
            get;
        }

        string DeviceId
        {
            [return: NotNull]
            get;
        }

        string AppIdentifier
        {
            [return: NotNull]
            get;
        }

        double StatusBarHeight
        {
            [return: NotNull]
            get;
        }

        void CloseApp();

        void HideKeyboard();

        Task OpenStore();

        [return: NotNull]
        Task<string[]> GetStoreLinks();
    }
}
