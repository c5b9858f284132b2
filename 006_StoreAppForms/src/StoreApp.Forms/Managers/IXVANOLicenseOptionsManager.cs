/*
 * Fixed feature switches: customers integration, order tracking and order cancelling are all
 * turned on.
 */
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;

namespace StoreApp.Forms.Managers;

public sealed class IXVANOLicenseOptionsManager : ILicenseOptionsManager
{
    public bool HasCustomersIntegration => true;

    public bool HasOrderTracking => true;

    public bool HasOrderCancelling => true;
}
