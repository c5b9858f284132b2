/*
 * Declares read access to store configuration, both as typed properties and as raw values looked
 * up by string key. Each Get accessor has a TryGet partner that returns a bool and hands back the
 * value in an out parameter, for string, int, double or class results. ConfigurationsUpdated,
 * IsConfigurationsLoaded and EnsureConfigurationsLoaded expose when values change and whether they
 * are present.
 */
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using System;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore
{
    public interface IConfigurationsManager
    {
        event EventHandler ConfigurationsUpdated;

        BalancePolicy BalancePolicy { get; }
        double? MinimumOrderValue { get; }
        double? MaximumOrderValue { get; }
        int? MinimumBrandCount { get; }
        VerifiedField? VerifiedField { get; }
        TotalCartViewPosition? TotalCartValuePosition { get; }
        string? NonFreeLocationInfoMessage { get; }
        bool IsOrderingStopped { get; }
        CartCondition[]? CartConditions { get; }
        string? GetValue(string key);
        bool TryGetValue(string key, out string? value);
        int GetValueAsInt(string key);
        bool TryGetValueAsInt(string key, out int? value);
        double GetValueAsDouble(string key);
        bool TryGetValueAsDouble(string key, out double? value);
        /// <summary>
        /// The class constraint makes T? a nullable reference type, so the signature allows a null
        /// result.
        /// </summary>
        T? GetValueAsObject<T>(string key) where T : class;
        bool TryGetValueAsObject<T>(string key, out T? value) where T : class;

        bool IsConfigurationsLoaded();
        Task EnsureConfigurationsLoaded();
    }
}
