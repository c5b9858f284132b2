/*
 * Returns one fixed set of sign-up, account, address and ordering switches for this tenant. It is
 * the only set here that hides the country code, puts the login flow first and blocks use without
 * an approved account. It allows commercial users only and allows order editing.
 */
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;

namespace StoreApp.Forms.Managers;

public sealed class RENVOLORCustomizationOptionsManager : ICustomizationOptionsManager
{
    public VerifiedField SignUpFields => VerifiedField.Email;

    public bool ShowCountryCode => false;

    public bool IsLoginFlowFirst => true;

    public UserType AllowedUserTypes => UserType.Commercial;

    /// <summary>
    /// False, so an unapproved account cannot use the app under this set.
    /// </summary>
    public bool CanUseAppWithoutApprovedAccount => false;

    public AddressSpecificity AddressSpecificity => AddressSpecificity.CityOrRegion;

    public bool IsDeliveryTimeRequired => true;

    public bool IsRegionRequired => true;

    public bool IsRegionVisible => true;

    public bool IsFreeLocation => true;

    public bool IsFractionsAllowedInUnitQuantity => true;

    public bool IsEditingOrderAllowed => true;

    public CommercialCustomerType CustomerType => CommercialCustomerType.Business;

    public bool IsForgetPasswordEnabled => true;
}
