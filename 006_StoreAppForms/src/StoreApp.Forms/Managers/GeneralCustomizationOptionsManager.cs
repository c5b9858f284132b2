/*
 * Returns one fixed set of sign-up, account, address and ordering switches. Only email is verified
 * at sign-up, and only commercial users are allowed. The address precision is regional except for
 * cities. Regions are hidden and not required, and orders can be edited.
 */
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;

namespace StoreApp.Forms.Managers;

public sealed class GeneralCustomizationOptionsManager : ICustomizationOptionsManager
{
    public VerifiedField SignUpFields => VerifiedField.Email;

    public bool ShowCountryCode => true;

    public bool IsLoginFlowFirst => false;

    public UserType AllowedUserTypes => UserType.Commercial;

    public bool CanUseAppWithoutApprovedAccount => true;

    public AddressSpecificity AddressSpecificity => AddressSpecificity.RegionalExceptForCities;

    /// <summary>
    /// Delivery time, region and free location are all off in this set.
    /// </summary>
    public bool IsDeliveryTimeRequired => false;

    public bool IsRegionRequired => false;

    public bool IsRegionVisible => false;

    public bool IsFreeLocation => false;

    public bool IsFractionsAllowedInUnitQuantity => true;

    public bool IsEditingOrderAllowed => true;

    public CommercialCustomerType CustomerType => CommercialCustomerType.Consumer;

    public bool IsForgetPasswordEnabled => true;
}
