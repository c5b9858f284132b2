/*
 * Copies profile data from a BaseUserInfo into an existing UserSettings in place, branching on
 * whether the profile is a personal UserInfo or a CommercialUserInfo. A commercial request status
 * and a commercial customer id can appear both at top level and inside the nested
 * CommercialCustomerInfo. The two copies of each are reconciled: a value present in only one place
 * wins, and two differing values give null.
 */
using System.Globalization;
using PrinoTec.Shared.Managers.Abstractions.Models;
using PrinoTec.Shared.Models.Profile;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using EnumsNET;
using AccountStatus = PrinoTec.Shared.Models.Profile.AccountStatus;

namespace PrinoTec.Shared.Helpers.OnlineStore;

public static class UserMapper
{

    public static void UpdateUserSettingsFromUserInfo(UserSettings userSettings, BaseUserInfo baseUserInfo)
    {
        if (userSettings == null)
            throw new ArgumentNullException(nameof(userSettings));
        if (baseUserInfo == null)
            throw new ArgumentNullException(nameof(baseUserInfo));
        userSettings.UserId = baseUserInfo.Id;
        // Profile subtypes other than these two leave FirstName and LastName untouched.
        switch (baseUserInfo)
        {
            case UserInfo userInfo:
                {
                    userSettings.FirstName = userInfo.FirstName;
                    userSettings.LastName = userInfo.LastName;
                    break;
                }

            case CommercialUserInfo commercialUserInfo:
                {
                    userSettings.FirstName = commercialUserInfo.Name;
                    userSettings.LastName = null!;
                    break;
                }
        }

        // UserName is filled from the phone number rather than from a separate field.
        userSettings.UserName = baseUserInfo.PhoneNumber;
        userSettings.Email = baseUserInfo.Email;
        userSettings.PhoneNumber = baseUserInfo.PhoneNumber;
        userSettings.CountryCode = baseUserInfo.CountryCode;
        userSettings.IsOrderStopped = baseUserInfo.IsOrderStopped;
        // Only personal profiles update OnlineId, QualaTorId and AccountStatus; for other subtypes
        // the previous values stay.
        if (baseUserInfo is UserInfo userAccountInfo)
        {
            userSettings.OnlineId = userAccountInfo.OnlineId;
            userSettings.QualaTorId = userAccountInfo.AlMohtarefId;
            // The numeric status is formatted and parsed back by underlying value; a value the
            // parse rejects leaves AccountStatus null.
            userSettings.AccountStatus = EnumsNET.Enums.TryParse<AccountStatus>(userAccountInfo.AccountStatus.ToString(CultureInfo.InvariantCulture),
                ignoreCase: false,
                out AccountStatus result, EnumsNET.EnumFormat.UnderlyingValue)
                ? result
                : null;
        }

        // A status is kept only if it parses and IsDefined confirms it is a named member, so an
        // unknown number becomes null rather than an out-of-range enum value.
        CommercialCustomerRequestStatus? currentRequestStatus = baseUserInfo.CommercialCustomerRequestStatus switch
        {
            null => null,
            _ => EnumsNET.Enums.TryParse<CommercialCustomerRequestStatus>(
                baseUserInfo.CommercialCustomerRequestStatus.Value.ToString(CultureInfo.InvariantCulture),
                ignoreCase: false,
                out CommercialCustomerRequestStatus result, EnumsNET.EnumFormat.UnderlyingValue)
                ? !EnumsNET.Enums.IsDefined(result) ? null : result
                : null
        };
        CommercialCustomerRequestStatus? commertialRequestStatus = baseUserInfo.CommercialCustomerInfo?.CommercialCustomerRequestStatus switch
        {
            null => null,
            _ => EnumsNET.Enums.TryParse<CommercialCustomerRequestStatus>(
                baseUserInfo.CommercialCustomerInfo.CommercialCustomerRequestStatus.Value.ToString(CultureInfo.InvariantCulture),
                ignoreCase: false,
                out CommercialCustomerRequestStatus result, EnumsNET.EnumFormat.UnderlyingValue)
                ? !EnumsNET.Enums.IsDefined(result) ? null : result
                : null
        };
        // For example, a top-level status with no nested one gives the top-level value, while two
        // different statuses give null.
        userSettings.CommercialCustomerRequestStatus = (currentRequestStatus, commertialRequestStatus) switch
        {
            (null, null) => null,
            (not null, null) => currentRequestStatus,
            (null, not null) => commertialRequestStatus,
            (not null, not null) => currentRequestStatus == commertialRequestStatus ? currentRequestStatus : null
        };
        // ImageUrl is cleared on every mapping, whatever it held before.
        userSettings.ImageUrl = null;

        // An id counts only if it parses as a long and is not zero, and the original string is
        // kept rather than the parsed number; for example "0" or "abc" gives null, while "42"
        // stays "42".
        var id = long.TryParse(baseUserInfo.CommercialCustomerId, out var id1) ? id1 == 0 ? null : baseUserInfo.CommercialCustomerId : null;
        var id2 = long.TryParse(baseUserInfo.CommercialCustomerInfo?.CommercialCustomerId, out var id2Value) ? id2Value == 0 ? null : baseUserInfo.CommercialCustomerInfo.CommercialCustomerId : null;
        // Ids are compared as strings, so "42" and "042" count as different and give null.
        userSettings.CommercialCustomerId = (id, id2) switch
        {
            (null, null) => null,
            (null, not null) => id2,
            (not null, null) => id,
            (not null, not null) => id == id2 ? id : null,
        };
        // The nested info is stored by reference only when it has a Name; otherwise the setting is
        // cleared.
        userSettings.CommercialCustomerInfo = baseUserInfo.CommercialCustomerInfo?.Name is null ? null : baseUserInfo.CommercialCustomerInfo;
    }
}
