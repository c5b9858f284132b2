/*
 * Holds a user's address as a reactive model. Each property setter goes through
 * RaiseAndSetIfChanged, so bound views hear about a change only when the new value differs from
 * the stored one. Attributes on both the properties and the JsonConstructor parameters map keys
 * such as UserID, ApartmentNo and PhoneNo. Newtonsoft therefore builds instances through that
 * constructor and hands ID, Street, SpecialMark and LastUse to BasAddress. The copy constructor
 * backs Clone.
 */
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;

namespace PrinoTec.Shared.Models.Profile.OnlineStore
{
  public sealed class Address : BasAddress, ICloneable
  {
    /// <summary>
    /// Backing fields for the reactive properties, written through the setters so that
    /// notifications fire.
    /// </summary>
    private long _userId;
    private string _apartmentNumber;
    private string _floorNumber;
    private string _homeNumber;
    private string _state;
    private string _city;
    private string _area;
    private string _areaCode;
    private string _phoneNumber;
    private string _fullAddress1;
    private string _fullAddress2;

    [Reactive, JsonProperty("UserID")]
    public long UserId
    {
      get => _userId;
      // RaiseAndSetIfChanged compares the old and new value with the default equality comparer.
      // For example, setting UserId from 5 to 5 raises nothing, while 5 to 6 raises the change
      // notifications.
      set => this.RaiseAndSetIfChanged(ref _userId, value);
    }
    [Reactive, JsonProperty("ApartmentNo")]
    public string ApartmentNumber
    {
      get => _apartmentNumber;
      set => this.RaiseAndSetIfChanged(ref _apartmentNumber, value);
    }

    [Reactive, JsonProperty("FloorNo")]
    public string FloorNumber
    {
      get => _floorNumber;
      set => this.RaiseAndSetIfChanged(ref _floorNumber, value);
    }

    [Reactive, JsonProperty("HomeNo")]
    public string HomeNumber
    {
      get => _homeNumber;
      set => this.RaiseAndSetIfChanged(ref _homeNumber, value);
    }

    [Reactive, JsonProperty("State")]
    public string State
    {
      get => _state;
      set => this.RaiseAndSetIfChanged(ref _state, value);
    }

    [Reactive, JsonProperty("City")]
    public string City
    {
      get => _city;
      set => this.RaiseAndSetIfChanged(ref _city, value);
    }

    [Reactive, JsonProperty("Area")]
    public string Area
    {
      get => _area;
      set => this.RaiseAndSetIfChanged(ref _area, value);
    }

    [Reactive, JsonProperty("AreaCode")]
    public string AreaCode
    {
      get => _areaCode;
      set => this.RaiseAndSetIfChanged(ref _areaCode, value);
    }

    [Reactive, JsonProperty("PhoneNo")]
    public string PhoneNumber
    {
      get => _phoneNumber;
      set => this.RaiseAndSetIfChanged(ref _phoneNumber, value);
    }

    [Reactive, JsonProperty("FullAddress1")]
    public string FullAddress1
    {
      get => _fullAddress1;
      set => this.RaiseAndSetIfChanged(ref _fullAddress1, value);
    }

    [Reactive, JsonProperty("FullAddress2")]
    public string FullAddress2
    {
      get => _fullAddress2;
      set => this.RaiseAndSetIfChanged(ref _fullAddress2, value);
    }

    /// <summary>
    /// Newtonsoft fills each parameter from the key named in its attribute. A key missing from the
    /// JSON yields the type default, so an absent "UserID" gives 0 and an absent "City" gives null.
    /// </summary>
    [JsonConstructor]
    public Address(
      [JsonProperty("ID")] int id,
      [JsonProperty("Street")] string street,
      [JsonProperty("SpecialMark")] string specialMark,
      [JsonProperty("LastUse")] bool lastUse,
      [JsonProperty("UserID")] long userId,
      [JsonProperty("ApartmentNo")] string apartmentNumber,
      [JsonProperty("FloorNo")] string floorNumber,
      [JsonProperty("HomeNo")] string homeNumber,
      [JsonProperty("State")] string state,
      [JsonProperty("City")] string city,
      [JsonProperty("Area")] string area,
      [JsonProperty("AreaCode")] string areaCode,
      [JsonProperty("PhoneNo")] string phoneNumber,
      [JsonProperty("FullAddress1")] string fullAddress1,
      [JsonProperty("FullAddress2")] string fullAddress2)
      : base(id, street, specialMark, lastUse)
    {
      // Values are assigned through the setters rather than the fields, so the same
      // change-notification path runs as for later edits.
      UserId = userId;
      ApartmentNumber = apartmentNumber;
      FloorNumber = floorNumber;
      HomeNumber = homeNumber;
      State = state;
      City = city;
      Area = area;
      AreaCode = areaCode;
      PhoneNumber = phoneNumber;
      FullAddress1 = fullAddress1;
      FullAddress2 = fullAddress2;
    }

    /// <summary>
    /// The base part is copied by BasAddress's own copy constructor before the fields below are
    /// copied.
    /// </summary>
    public Address(Address address)
    : base(address)
    {
      if (address == null) throw new ArgumentNullException(nameof(address));

      // Every derived property is a string or a long, so after this copy, changing one instance's
      // properties never alters the other.
      UserId = address.UserId;
      ApartmentNumber = address.ApartmentNumber;
      FloorNumber = address.FloorNumber;
      HomeNumber = address.HomeNumber;
      State = address.State;
      City = address.City;
      Area = address.Area;
      AreaCode = address.AreaCode;
      PhoneNumber = address.PhoneNumber;
      FullAddress1 = address.FullAddress1;
      FullAddress2 = address.FullAddress2;
    }

    public Address Clone() => new Address(this);

    #region ICloneable
    /// <summary>
    /// The explicit ICloneable implementation forwards to the typed Clone.
    /// </summary>
    object ICloneable.Clone() => Clone();
    #endregion
  }
}
