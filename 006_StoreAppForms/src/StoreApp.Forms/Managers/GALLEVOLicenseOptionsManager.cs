/*
 * Fixed feature switches: customers integration and order cancelling are on, and order tracking is
 * off.
 */
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;

namespace StoreApp.Forms.Managers;

public sealed class GALLEVOLicenseOptionsManager : ILicenseOptionsManager
{
    public bool HasCustomersIntegration => true;

    public bool HasOrderTracking => false;

    public bool HasOrderCancelling => true;
}
