/*
 * Holds the signed-in user's profile and app flags as a mutable object that Newtonsoft.Json can
 * deserialize. A copy constructor backs Clone and copies every stored property, giving the nested
 * CommercialCustomerInfo its own clone. A fixed 19-entry property list drives ToString, the
 * debugger display and an initializer-style string, with the password masked.
 */
using System.Diagnostics;
using PrinoTec.Shared.Helpers;
using PrinoTec.Shared.Models.Profile;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using Newtonsoft.Json;

namespace PrinoTec.Shared.Managers.Abstractions.Models;

// ReSharper disable once InconsistentNaming
[DebuggerDisplay($"{{{nameof(ToInitializedObjectPropertiesString)}(),nq}}")]
public sealed partial class UserSettings : ICloneable
{
    /// <summary>
    /// Newtonsoft.Json uses this parameterless constructor and then sets properties, so IsFirstTime
    /// starts true unless the JSON supplies a value.
    /// </summary>
    [JsonConstructor]
    public UserSettings()
    {
    }

    /// <summary>
    /// Copy constructor used by Clone. The in modifier only passes the reference read-only. A
    /// property added to the class must also be assigned here, or clones will lose it.
    /// </summary>
    public UserSettings(in UserSettings userSettings)
    {
        if (userSettings == null)
            throw new ArgumentNullException(nameof(userSettings));

        UserId = userSettings.UserId;
        FirstName = userSettings.FirstName;
        LastName = userSettings.LastName;
        UserName = userSettings.UserName;
        Password = userSettings.Password;
        Email = userSettings.Email;
        PhoneNumber = userSettings.PhoneNumber;
        CountryCode = userSettings.CountryCode;
        OnlineId = userSettings.OnlineId;
        QualaTorId = userSettings.QualaTorId;
        AccountStatus = userSettings.AccountStatus;
        CommercialCustomerRequestStatus = userSettings.CommercialCustomerRequestStatus;
        ImageUrl = userSettings.ImageUrl;
        CommercialCustomerId = userSettings.CommercialCustomerId;
        // The nested info gets its own clone rather than the same reference, so the copy does not
        // point at the source's object.
        CommercialCustomerInfo = userSettings.CommercialCustomerInfo?.Clone();
        IsFirstTime = userSettings.IsFirstTime;
        IsPhoneNumberVerified = userSettings.IsPhoneNumberVerified;
        IsEmailVerified = userSettings.IsEmailVerified;
        IsOrderStopped = userSettings.IsOrderStopped;
    }

    /// <summary>
    /// Both null and zero count as logged out; for example, UserId 0 gives false and 15 gives true.
    /// </summary>
    public bool IsLoggedIn => UserId is not null and not 0;


    public bool IsFirstTime { get; set; } = true;

    public long? UserId { get; set; }

    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    public string? UserName { get; set; }

    public string? Password { get; set; }

    public string? Email { get; set; }

    public string? PhoneNumber { get; set; }

    public string? CountryCode { get; set; }

    public long OnlineId { get; set; }

    public long QualaTorId { get; set; }

    public AccountStatus? AccountStatus { get; set; }

    public CommercialCustomerRequestStatus? CommercialCustomerRequestStatus { get; set; }

    public string? ImageUrl { get; set; }

    public string? CommercialCustomerId { get; set; }

    public CommercialCustomerInfo? CommercialCustomerInfo { get; set; }

    public bool IsPhoneNumberVerified { get; set; }

    public bool IsEmailVerified { get; set; }

    public bool IsOrderStopped { get; set; }

    public string[] GetToStringProperties()
    {
        // The array size must match the number of entries filled below. Adding a property means
        // raising 19 and adding an index, or the write throws IndexOutOfRangeException.
        var optionalProperties = new string[19];
        optionalProperties[0] = $"{nameof(UserId)} = {UserId?.ToString(global::System.Globalization.CultureInfo.InvariantCulture) ?? "null"}";
        // Blank or whitespace-only strings print as null, so "  " and a real null look the same in
        // the output.
        optionalProperties[1] = $"{nameof(FirstName)} = {(string.IsNullOrWhiteSpace(FirstName) ? "null" : FirstName.ToString(global::System.Globalization.CultureInfo.InvariantCulture))}";
        optionalProperties[2] = $"{nameof(LastName)} = {(string.IsNullOrWhiteSpace(LastName) ? "null" : LastName.ToString(global::System.Globalization.CultureInfo.InvariantCulture))}";
        optionalProperties[3] = $"{nameof(UserName)} = {(string.IsNullOrWhiteSpace(UserName) ? "null" : UserName.ToString(global::System.Globalization.CultureInfo.InvariantCulture))}";
        // The password text is never printed; any non-blank value shows as three asterisks.
        optionalProperties[4] = $"{nameof(Password)} = {(string.IsNullOrWhiteSpace(Password) ? "null" : "***")}";
        optionalProperties[5] = $"{nameof(Email)} = {(string.IsNullOrWhiteSpace(Email) ? "null" : Email.ToString(global::System.Globalization.CultureInfo.InvariantCulture))}";
        optionalProperties[6] = $"{nameof(PhoneNumber)} = {(string.IsNullOrWhiteSpace(PhoneNumber) ? "null" : PhoneNumber.ToString(global::System.Globalization.CultureInfo.InvariantCulture))}";
        optionalProperties[7] = $"{nameof(CountryCode)} = {(string.IsNullOrWhiteSpace(CountryCode) ? "null" : CountryCode.ToString(global::System.Globalization.CultureInfo.InvariantCulture))}";
        optionalProperties[8] = $"{nameof(OnlineId)} = {OnlineId.ToString(global::System.Globalization.CultureInfo.InvariantCulture)}";
        optionalProperties[9] = $"{nameof(QualaTorId)} = {QualaTorId.ToString(global::System.Globalization.CultureInfo.InvariantCulture)}";
        // Nullable enums print through the enum's ToString, or as null when unset.
        optionalProperties[10] = $"{nameof(AccountStatus)} = {AccountStatus?.ToString() ?? "null"}";
        optionalProperties[11] = $"{nameof(CommercialCustomerRequestStatus)} = {CommercialCustomerRequestStatus?.ToString() ?? "null"}";
        optionalProperties[12] = $"{nameof(ImageUrl)} = {(string.IsNullOrWhiteSpace(ImageUrl) ? "null" : ImageUrl.ToString(global::System.Globalization.CultureInfo.InvariantCulture))}";
        optionalProperties[13] = $"{nameof(CommercialCustomerId)} = {(string.IsNullOrWhiteSpace(CommercialCustomerId) ? "null" : CommercialCustomerId.ToString(global::System.Globalization.CultureInfo.InvariantCulture))}";
        optionalProperties[14] = $"{nameof(CommercialCustomerInfo)} = {CommercialCustomerInfo?.ToString() ?? "null"}";
        optionalProperties[15] = $"{nameof(IsFirstTime)} = {IsFirstTime.ToString(global::System.Globalization.CultureInfo.InvariantCulture)}";
        optionalProperties[16] = $"{nameof(IsPhoneNumberVerified)} = {IsPhoneNumberVerified.ToString(global::System.Globalization.CultureInfo.InvariantCulture)}";
        optionalProperties[17] = $"{nameof(IsEmailVerified)} = {IsEmailVerified.ToString(global::System.Globalization.CultureInfo.InvariantCulture)}";
        optionalProperties[18] = $"{nameof(IsOrderStopped)} = {IsOrderStopped.ToString(global::System.Globalization.CultureInfo.InvariantCulture)}";
        return optionalProperties;
    }

    public string ToInitializedObjectPropertiesString() => string.Join(", ", GetToStringProperties());
    public string ToObjectInitializerString() => "{ " + ToInitializedObjectPropertiesString() + " }";
    /// <summary>
    /// Produces text shaped like a C# object initializer, for example new
    /// global::PrinoTec.Shared.Managers.Abstractions.Models.UserSettings { UserId = 5, FirstName =
    /// null, ... }.
    /// </summary>
    public override string ToString() => ("new global::" + typeof(UserSettings).FullName + " { " + ToInitializedObjectPropertiesString() + " }").ToString();

    public UserSettings Clone() => new(this);

    /// <summary>
    /// Explicit interface implementation, so ICloneable callers get the same copy while direct
    /// callers get a typed UserSettings.
    /// </summary>
    object ICloneable.Clone() => this.Clone();
}
