/*
 * Fixed feature switches: order tracking and order cancelling are on, and customers integration is
 * off.
 */
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;

namespace StoreApp.Forms.Managers;

public sealed class ZALVETIALicenseOptionsManager : ILicenseOptionsManager
{
    public bool HasCustomersIntegration => false;

    public bool HasOrderTracking => true;

    public bool HasOrderCancelling => true;
}
