/*
 * Carries the online server address returned by the host lookup. The get-only property can be
 * filled only through the constructor that the JSON deserializer is directed to use.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace StoreApp.Forms.Managers;

[DataContract]
public sealed class ServerHostResult
{
    /// <summary>
    /// Required.Always on this parameter makes Newtonsoft.Json throw when OnlineAddress is missing
    /// or null in the JSON.
    /// </summary>
    [JsonConstructor]
    public ServerHostResult([JsonProperty(nameof(OnlineAddress), Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate)] string onlineAddress)
    {
        OnlineAddress = onlineAddress;
    }

    /// <summary>
    /// The same name and required rule are declared for DataContract serializers.
    /// </summary>
    [DataMember(Name = nameof(OnlineAddress), IsRequired = true)]
    [JsonProperty(nameof(OnlineAddress), Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string OnlineAddress { get; }
}
