/*
 * Models a customer's delivery location as a reactive address: governorate, city and area names
 * and codes, plus coordinates, on top of the BasAddress fields. Setters raise change notifications
 * only when a value differs. Newtonsoft builds instances through the JsonConstructor. The copy
 * constructor backs Clone. KeyGetter and EqualityComparer are static delegates that give callers a
 * key and a comparison without writing their own lambdas.
 */
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;

namespace PrinoTec.Shared.Models.Profile.OnlineStore
{
  public sealed class CustomerAddress : BasAddress, ICloneable
  {
    /// <summary>
    /// Backing fields, written only through the property setters.
    /// </summary>
    private long _customerId;
    private string _governorateName;
    private string _governorateCode;
    private string _cityName;
    private string _cityCode;
    private string _areaName;
    private string _areaCode;
    private double _latitude;
    private double _longitude;

    [Reactive, JsonProperty("CustomerID")]
    public long CustomerId
    {
      get => _customerId;
      // Notification fires only on a real change. For example, setting CustomerId 7 to 7 is
      // silent.
      set => this.RaiseAndSetIfChanged(ref _customerId, value);
    }

    [Reactive, JsonProperty("GovernorateName")]
    public string GovernorateName
    {
      get => _governorateName;
      set => this.RaiseAndSetIfChanged(ref _governorateName, value);
    }

    [Reactive, JsonProperty("GovernorateCode")]
    public string GovernorateCode
    {
      get => _governorateCode;
      set => this.RaiseAndSetIfChanged(ref _governorateCode, value);
    }

    [Reactive, JsonProperty("CityName")]
    public string CityName
    {
      get => _cityName;
      set => this.RaiseAndSetIfChanged(ref _cityName, value);
    }

    [Reactive, JsonProperty("CityCode")]
    public string CityCode
    {
      get => _cityCode;
      set => this.RaiseAndSetIfChanged(ref _cityCode, value);
    }

    [Reactive, JsonProperty("AreaName")]
    public string AreaName
    {
      get => _areaName;
      set => this.RaiseAndSetIfChanged(ref _areaName, value);
    }

    [Reactive, JsonProperty("AreaCode")]
    public string AreaCode
    {
      get => _areaCode;
      set => this.RaiseAndSetIfChanged(ref _areaCode, value);
    }

    /// <summary>
    /// For a double, equality is exact, so 30.0 to 30.0000001 still counts as a change and
    /// notifies.
    /// </summary>
    [Reactive, JsonProperty("Latitude")]
    public double Latitude
    {
      get => _latitude;
      set => this.RaiseAndSetIfChanged(ref _latitude, value);
    }

    [Reactive, JsonProperty("Longitude")]
    public double Longitude
    {
      get => _longitude;
      set => this.RaiseAndSetIfChanged(ref _longitude, value);
    }

    /// <summary>
    /// Only ID and CustomerID carry explicit keys. Newtonsoft matches the other parameters to JSON
    /// keys by name, ignoring case, so "street" binds "Street" and "latitude" binds "Latitude". A
    /// missing coordinate comes in as 0.
    /// </summary>
    [JsonConstructor]
    public CustomerAddress(
      [JsonProperty("ID")] int id,
      string street, string specialMark,
      bool lastUse,
      [JsonProperty("CustomerID")] long customerId,
      string governorateName,
      string governorateCode,
      string cityName,
      string cityCode,
      string areaName,
      string areaCode,
      double latitude,
      double longitude)
      : base(id, street, specialMark, lastUse)
    {
      CustomerId = customerId;
      GovernorateName = governorateName;
      GovernorateCode = governorateCode;
      CityName = cityName;
      CityCode = cityCode;
      AreaName = areaName;
      AreaCode = areaCode;
      Latitude = latitude;
      Longitude = longitude;
    }

    /// <summary>
    /// Copies the base fields through BasAddress, then each derived value. All of these are strings
    /// or doubles, so the copy is independent of its source.
    /// </summary>
    public CustomerAddress(CustomerAddress customerAddress)
      : base(customerAddress)
    {
      CustomerId = customerAddress.CustomerId;
      GovernorateName = customerAddress.GovernorateName;
      GovernorateCode = customerAddress.GovernorateCode;
      CityName = customerAddress.CityName;
      CityCode = customerAddress.CityCode;
      AreaName = customerAddress.AreaName;
      AreaCode = customerAddress.AreaCode;
      Latitude = customerAddress.Latitude;
      Longitude = customerAddress.Longitude;
    }

    public CustomerAddress Clone() => new CustomerAddress(this);

    #region ICloneable
    object ICloneable.Clone() => Clone();
    #endregion

    /// <summary>
    /// Uses the base Id as the key, so two addresses with the same Id map to the same key.
    /// </summary>
    public static readonly Func<CustomerAddress, int> KeyGetter = x => x.Id;

    /// <summary>
    /// Compares with the == operator rather than field by field. Unless an operator is declared for
    /// these types, that is reference identity, so a Clone does not equal its source.
    /// </summary>
    public static readonly Func<CustomerAddress, CustomerAddress, bool>
      EqualityComparer = (f, s) => f == s;
  }
}
