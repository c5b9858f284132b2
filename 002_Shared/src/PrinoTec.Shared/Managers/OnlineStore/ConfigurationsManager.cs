/*
 * Keeps the store's configuration as a dictionary of raw string values fetched from the
 * configurations service, and exposes it through typed properties and through generic get and
 * try-get accessors. Callers must await EnsureConfigurationsLoaded first. Until then GetValue and
 * the typed Get methods throw, and every TryGetValue variant and every property returns its
 * missing-value default. The semaphore lets only one caller run the initial fetch. When the
 * ConfigurationsUpdated Prism event is published, the dictionary is fetched again and replaced as
 * a whole, and then the manager's own ConfigurationsUpdated event is raised.
 */
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Events;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Newtonsoft.Json;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Managers.OnlineStore
{
    public sealed class ConfigurationsManager : IConfigurationsManager, IDisposable
    {
        /// <summary>
        /// Dictionary key read by the BalancePolicy property; the string constants below are values
        /// that may be stored under it.
        /// </summary>
        public const string ConfigBalanceKey = "02001";

        /// <summary>
        /// "Bestandsanzeige_09/2018_BesPol1, Bestandsanzeige aktiv"
        /// </summary>
        public const string ConfigBalanceAvailableBalance = "1";

        /// <summary>
        /// "Bestandsanzeige_09/2018_BesPol2, Bestandsanzeige aktiv, wenn auf TP2 und Lagerort > 1 verfügbar, Anzeige Check aktiv, fehlender Bestand Prod wird durch Vorbestellung aus Manu simuliert"
        /// </summary>
        public const string ConfigBalanceAvailableOrNotAvailable = "2";

        /// <summary>
        /// "Bestandsanzeige_09/2018_BesPol3, Anzeige möglich, aber Bestand soll nicht angezeigt werden (leer)"
        /// </summary>
        public const string ConfigBalanceWithoutBalance = "3";

        /// <summary>
        /// "Bestandsanzeige_09/2018_BesPol4, Bestandsanzeige aktiv, Anzeige der Bestandsmenge ist deaktiviert, wenn GenArtNr = 1"
        /// </summary>
        public const string ConfigBalanceQuantityIsNotAvailable = "4";

        /// <summary>
        /// Dictionary keys read by the matching properties further down, so changing one changes
        /// which entry a property reads.
        /// </summary>
        public const string MinimumOrderValueKey = "03001";

        public const string MaximumOrderValueKey = "03002";

        public const string MinimumBrandCountKey = "03003";

        public const string VerifiedFieldKey = "03004";

        public const string TotalCartValuePositionKey = "03005";

        public const string NonFreeLocationInfoMessageKey = "03006";

        public const string IsOrderingStoppedKey = "03007";

        public const string ConditionsKey = "03008";

        private readonly IConfigurationsService _configurationsService;
        /// <summary>
        /// Count of one: it serialises EnsureConfigurationsLoaded so that concurrent first callers
        /// trigger a single fetch.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        /// <summary>
        /// Kept so that Dispose can end the Prism subscription made in the constructor.
        /// </summary>
        private readonly SubscriptionToken _configurationsUpdatedSubscriptionToken;
        /// <summary>
        /// Null means not loaded. It is replaced as a whole on every refresh and never edited in
        /// place.
        /// </summary>
        private Dictionary<string, string>? _configurations;

        /// <summary>
        /// Both arguments are required. The event aggregator is only used to subscribe, so it is
        /// not stored.
        /// </summary>
        public ConfigurationsManager(IEventAggregator eventAggregator, IConfigurationsService configurationsService)
        {
            if (eventAggregator is null)
            {
                throw new ArgumentNullException(nameof(eventAggregator));
            }

            this._configurationsService = configurationsService ?? throw new ArgumentNullException(nameof(configurationsService));
            this._semaphore = new SemaphoreSlim(1, 1);

            // Prism runs the handler on the publishing thread by default, so a backend refresh
            // starts on whichever thread published the event.
            _configurationsUpdatedSubscriptionToken = eventAggregator.GetEvent<ConfigurationsUpdated>().Subscribe(OnConfigurationsChangedOnBackend);
        }

        /// <summary>
        /// Raised after each backend-triggered refresh attempt, including one whose fetch failed,
        /// in which case the previous dictionary is still in place.
        /// </summary>
        public event EventHandler? ConfigurationsUpdated;

        /// <summary>
        /// Handler for the Prism event. A failed fetch is swallowed and subscribers are still
        /// notified, so a notification does not prove that the values changed.
        /// </summary>
        private async void OnConfigurationsChangedOnBackend()
        {
            // Catch exceptions to avoid unobserved exception. Nothing we can do here really anyway
            try
            {
                await RefreshConfigurations().ConfigureAwait(false);
            }
            catch (Exception) { }

            // Verify event is not null after refresh because there may be event handlers waiting on refresh
            ConfigurationsUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Awaits the service and points the field at the returned dictionary; a null result puts
        /// the manager back into the not-loaded state. If the call throws, the field is left
        /// untouched.
        /// </summary>
        private async Task RefreshConfigurations()
        {
            var values = await _configurationsService.GetConfigurations().ConfigureAwait(false);
            _configurations = values;
        }

        /// <summary>
        /// Reads the value as an int, turns it back into an invariant-culture string and lets
        /// EnumsNET match it against the members' underlying values. For example, a stored " 2 "
        /// parses to 2 and becomes "2". A missing or non-integer value, or one the parse rejects,
        /// yields Unknown.
        /// </summary>
        public BalancePolicy BalancePolicy
        {
            get
            {
                if (this.TryGetValueAsInt(ConfigBalanceKey, out var intValue)
                    && intValue.HasValue
                    && EnumsNET.Enums.TryParse(intValue.Value.ToString(CultureInfo.InvariantCulture), false, out BalancePolicy resultValue, EnumsNET.EnumFormat.UnderlyingValue))
                {
                    return resultValue;
                }
                return BalancePolicy.Unknown;
            }
        }

        /// <summary>
        /// Parsed with invariant culture, allowing exponents and thousands separators, so "1,500.5"
        /// gives 1500.5. Zero, a missing value and an unparseable value all give null.
        /// </summary>
        public double? MinimumOrderValue
        {
            get
            {
                if (this.TryGetValueAsDouble(MinimumOrderValueKey, out var value))
                {
                    if (value == null)
                        return null;
                    if (value == 0)
                        return null;
                    return value.Value;
                }
                return null;
            }
        }

        /// <summary>
        /// Same rules as MinimumOrderValue: zero, a missing value or an unparseable value gives
        /// null.
        /// </summary>
        public double? MaximumOrderValue
        {
            get
            {
                if (this.TryGetValueAsDouble(MaximumOrderValueKey, out var value))
                {
                    if (value is null)
                        return null;
                    if (value == 0)
                        return null;
                    return value;
                }
                return null;
            }
        }

        /// <summary>
        /// Integer parse of the stored text, where zero, missing and non-integer values give null;
        /// for example, "0" and "abc" both return null.
        /// </summary>
        public int? MinimumBrandCount
        {
            get
            {
                if (this.TryGetValueAsInt(MinimumBrandCountKey, out var value))
                {
                    if (value is null)
                        return null;
                    if (value == 0)
                        return null;
                    return value;
                }
                return null;
            }
        }

        /// <summary>
        /// Converted like BalancePolicy, but every failure returns None, so this getter never
        /// yields null despite its nullable type.
        /// </summary>
        public Enums.OnlineStore.VerifiedField? VerifiedField
        {
            get
            {
                if (this.TryGetValueAsInt(VerifiedFieldKey, out var intValue)
                    && intValue.HasValue
                    && EnumsNET.Enums.TryParse(intValue.Value.ToString(CultureInfo.InvariantCulture), false, out Enums.OnlineStore.VerifiedField resultValue, EnumsNET.EnumFormat.UnderlyingValue))
                {
                    return resultValue;
                }
                return Enums.OnlineStore.VerifiedField.None;
            }
        }

        /// <summary>
        /// Converted like BalancePolicy, but every failure returns Down, so this getter never
        /// yields null.
        /// </summary>
        public Enums.TotalCartViewPosition? TotalCartValuePosition
        {
            get
            {
                if (this.TryGetValueAsInt(TotalCartValuePositionKey, out var intValue)
                    && intValue.HasValue
                    && EnumsNET.Enums.TryParse(intValue.Value.ToString(CultureInfo.InvariantCulture), false, out Enums.TotalCartViewPosition resultValue, EnumsNET.EnumFormat.UnderlyingValue))
                {
                    return resultValue;
                }
                return Enums.TotalCartViewPosition.Down;
            }
        }

        /// <summary>
        /// Raw stored text, returned as it is; null when configurations are not loaded or the key
        /// is absent.
        /// </summary>
        public string? NonFreeLocationInfoMessage
        {
            get
            {
                if (this.TryGetValue(NonFreeLocationInfoMessageKey, out var value))
                {
                    return value;
                }
                return null;
            }
        }

        /// <summary>
        /// Trimmed and lower-cased before comparing, so " TRUE " and "1" both mean stopped. "yes",
        /// "0", an absent key or unloaded configurations give false.
        /// </summary>
        public bool IsOrderingStopped
        {
            get
            {
                if (this.TryGetValue(IsOrderingStoppedKey, out var value))
                {
                    var valTrimmedLowerCase = value?.Trim().ToLowerInvariant();
                    if (valTrimmedLowerCase != null)
                        return string.Equals(valTrimmedLowerCase, "true", StringComparison.Ordinal)
                        || string.Equals(valTrimmedLowerCase, "1", StringComparison.Ordinal);
                }
                return false;
            }
        }

        /// <summary>
        /// JSON array deserialised with Newtonsoft. It is null when the key is absent, the text is
        /// blank or the text is not valid JSON for the type, and a stored literal null also comes
        /// back as null.
        /// </summary>
        public CartCondition[]? CartConditions
        {
            get
            {
                if (this.TryGetValueAsObject<CartCondition[]>(ConditionsKey, out var cartConditions))
                {
                    return cartConditions;
                }
                return null;
            }
        }

        /// <summary>
        /// Strict accessor. It throws InvalidOperationException until EnsureConfigurationsLoaded
        /// has completed, and the dictionary indexer throws KeyNotFoundException for an absent key;
        /// the typed Get methods inherit both.
        /// </summary>
        public string GetValue(string key)
        {
            if (key is null) throw new ArgumentNullException(nameof(key));
            if (!IsConfigurationsLoaded())
            {
                throw new InvalidOperationException("Configurations must be loaded before accessing it. Please call \"EnsureConfigurationsLoaded\" first.");
            }
            return _configurations[key];
        }

        /// <summary>
        /// Non-throwing counterpart, though it still throws on a null key. Unloaded configurations
        /// behave like an absent key, so callers cannot tell the two cases apart.
        /// </summary>
        public bool TryGetValue(string key, out string? value)
        {
            if (key is null) throw new ArgumentNullException(nameof(key));
            if (!IsConfigurationsLoaded())
            {
                value = null;
                return false;
            }

            return _configurations.TryGetValue(key, out value);
        }

        /// <summary>
        /// int.TryParse here uses the current culture, unlike the double accessors, which fix the
        /// invariant culture. A parse failure becomes InvalidOperationException.
        /// </summary>
        public int GetValueAsInt(string key)
        {
            if (!int.TryParse(GetValue(key), out int value))
            {
                throw new InvalidOperationException($"The value for key {key} is not a valid int.");
            }
            return value;
        }

        /// <summary>
        /// Returns false with a null value both when the key is missing and when its text is not an
        /// integer. On true the value is always set.
        /// </summary>
        public bool TryGetValueAsInt(string key, out int? value)
        {
            if (TryGetValue(key, out var strValue))
            {
                if (int.TryParse(strValue, out var intValue))
                {
                    value = intValue;
                    return true;
                }
                else
                {
                    value = null;
                    return false;
                }
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Throws for unloaded or missing values as GetValue does, and throws
        /// InvalidOperationException when the text is not a number under invariant rules; "1.5"
        /// passes as 1.5.
        /// </summary>
        public double GetValueAsDouble(string key)
        {
            if (!double.TryParse(GetValue(key), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
            {
                throw new InvalidOperationException($"The value for key {key} is not a valid double.");
            }
            return value;
        }

        /// <summary>
        /// Non-throwing version with the same parse rules; missing and unparseable text both return
        /// false with a null value.
        /// </summary>
        public bool TryGetValueAsDouble(string key, out double? value)
        {
            if (TryGetValue(key, out var strValue))
            {
                if (double.TryParse(strValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var doubleValue))
                {
                    value = doubleValue;
                    return true;
                }
                else
                {
                    value = null;
                    return false;
                }
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Blank text is rejected before deserialising, and any Newtonsoft failure is rethrown as
        /// InvalidOperationException naming the raw text and the target type. Deserialising the
        /// literal text null returns null despite the non-null return type.
        /// </summary>
        public T GetValueAsObject<T>(string key) where T : class
        {
            var strValue = GetValue(key);

            if (string.IsNullOrWhiteSpace(strValue))
            {
                throw new InvalidOperationException($"The value for key {key} is not a valid {typeof(T).FullName}.");
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(strValue);
            }
            catch (Exception)
            {
                throw new InvalidOperationException($"Couldn't convert {strValue} to {typeof(T).FullName}.");
            }
        }

        /// <summary>
        /// Returns false for missing, blank or undeserialisable text. It returns true whenever
        /// DeserializeObject completes, even if that produced null.
        /// </summary>
        public bool TryGetValueAsObject<T>(string key, out T? value) where T : class
        {
            bool tryGetSucceeded;

            if (this.TryGetValue(key, out var strValue))
            {
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    value = null;
                    return false;
                }

                try
                {
                    value = JsonConvert.DeserializeObject<T>(strValue);
                    tryGetSucceeded = true;
                }
                catch (Exception)
                {
                    value = null;
                    tryGetSucceeded = false;
                }
            }
            else
            {
                value = null;
                return false;
            }

            return tryGetSucceeded;
        }

        /// <summary>
        /// The attribute tells the compiler that _configurations is non-null after a true result,
        /// which lets GetValue and TryGetValue use it without null checks.
        /// </summary>
        [MemberNotNullWhen(true, nameof(_configurations))]
        public bool IsConfigurationsLoaded()
        {
            return _configurations != null;
        }

        /// <summary>
        /// May be called repeatedly. The check runs inside the semaphore, so a caller that waited
        /// behind a running fetch returns without fetching again. If the fetch throws, finally
        /// frees the semaphore, the exception reaches the caller and the next call tries again.
        /// </summary>
        public async Task EnsureConfigurationsLoaded()
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                if (IsConfigurationsLoaded())
                {
                    return;
                }

                await RefreshConfigurations().ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Frees the semaphore and ends the Prism subscription, after which backend updates no
        /// longer refresh this instance.
        /// </summary>
        public void Dispose()
        {
            _semaphore.Dispose();
            _configurationsUpdatedSubscriptionToken.Dispose();
        }
    }
}
