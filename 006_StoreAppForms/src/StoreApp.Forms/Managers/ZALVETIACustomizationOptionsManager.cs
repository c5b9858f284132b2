/*
 * Returns one fixed set of sign-up, account, address and ordering switches for this tenant. No
 * member holds state or reads input. Email and phone number are verified at sign-up, commercial
 * and consumer users are both allowed, addresses are by city or region, and order editing is off.
 */
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;

namespace StoreApp.Forms.Managers;

public sealed class ZALVETIACustomizationOptionsManager : ICustomizationOptionsManager
{
    public VerifiedField SignUpFields => VerifiedField.EmailAndPhoneNumber;

    public bool ShowCountryCode => true;

    public bool IsLoginFlowFirst => false;

    public UserType AllowedUserTypes => UserType.CommercialAndConsumer;

    public bool CanUseAppWithoutApprovedAccount => true;

    public AddressSpecificity AddressSpecificity => AddressSpecificity.CityOrRegion;

    public bool IsDeliveryTimeRequired => true;

    public bool IsRegionRequired => true;

    public bool IsRegionVisible => true;

    public bool IsFreeLocation => true;

    public bool IsFractionsAllowedInUnitQuantity => true;

    /// <summary>
    /// Turned off here, unlike the general options class.
    /// </summary>
    public bool IsEditingOrderAllowed => false;

    public CommercialCustomerType CustomerType => CommercialCustomerType.Business;

    public bool IsForgetPasswordEnabled => true;
}
