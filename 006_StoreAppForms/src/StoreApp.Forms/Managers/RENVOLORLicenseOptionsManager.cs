/*
 * Fixed feature switches: customers integration and order tracking are on, and order cancelling is
 * off.
 */
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;

namespace StoreApp.Forms.Managers;

public sealed class RENVOLORLicenseOptionsManager : ILicenseOptionsManager
{
    public bool HasCustomersIntegration => true;

    public bool HasOrderTracking => true;

    public bool HasOrderCancelling => false;
}
