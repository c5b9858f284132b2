using PrinoTec.Shared.Enums.OnlineStore;

namespace PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore
{
    /// <summary>
    /// These are read-only switches and choices for sign-up, login order, addresses, regions,
    /// delivery, quantity entry and order editing. Every member is a getter, so callers read the
    /// options and cannot set them. Several of them work together: IsRegionRequired with
    /// IsRegionVisible, IsLoginFlowFirst with CanUseAppWithoutApprovedAccount, and CustomerType,
    /// which the summary limits to commercial accounts.
    /// </summary>
    public interface ICustomizationOptionsManager
    {
        /// <summary>
        /// Does login/signup or app first? When login/signup it shows login/signup screens first then leads to app. 
        /// Default is false (e.g. app first)
        /// </summary>
        bool IsLoginFlowFirst { get; }

        /// <summary>
        /// Specify what user types are allowed. Default is normal.
        /// </summary>
        UserType AllowedUserTypes { get; }

        /// <summary>
        /// Can Users access regular and normal pages without admin approval? Otherwise they will see DisplayWaitingScreen() interface.
        /// Default is false.
        /// </summary>
        bool CanUseAppWithoutApprovedAccount { get; }

        /// <summary>
        /// Specify sign up fields. Default is both phone and email.
        /// </summary>
        VerifiedField SignUpFields { get; }

        /// <summary>
        /// Show or hide country codes from user interface. Default is false (e.g. hide).
        /// </summary>
        bool ShowCountryCode { get; }

        /// <summary>
        /// Address required only street name or required both street and apartment. Default is required both of them.
        /// </summary>
        AddressSpecificity AddressSpecificity { get; }

        /// <summary>
        /// Is delivery time required on order checkout process. Default is required.
        /// </summary>
        bool IsDeliveryTimeRequired { get; }

        /// <summary>
        /// Is region required to select on ordering. Default is not required.
        /// </summary>
        bool IsRegionRequired { get; }

        /// <summary>
        /// Is region/location needed in the app. Default is visible.
        /// </summary>
        bool IsRegionVisible { get; }

        /// <summary>
        /// Is free location. Default is not free.
        /// </summary>
        bool IsFreeLocation { get; }

        /// <summary>
        /// Allow users with non fraction quantities to have fractions on the quantity.
        /// Default is no (Only users with piece unit can set fractions)
        /// </summary>
        bool IsFractionsAllowedInUnitQuantity { get; }

        /// <summary>
        /// Allow users to edit their orders.
        /// </summary>
        bool IsEditingOrderAllowed { get; }

        /// <summary>
        /// Represents if commercial user (when account type is commercial) is product shop, factory, or generic.
        /// </summary>
        CommercialCustomerType CustomerType { get; }

        /// <summary>
        /// Is forget password enabled in customization options.
        /// </summary>
        bool IsForgetPasswordEnabled { get; }
    }
}
