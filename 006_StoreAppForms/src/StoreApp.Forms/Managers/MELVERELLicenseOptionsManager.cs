/*
 * Fixed feature switches: only order cancelling is turned on, while customers integration and
 * order tracking are both off.
 */
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;

namespace StoreApp.Forms.Managers;

public sealed class MELVERELLicenseOptionsManager : ILicenseOptionsManager
{
    public bool HasCustomersIntegration => false;

    public bool HasOrderTracking => false;

    public bool HasOrderCancelling => true;
}
