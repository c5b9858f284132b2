/*
 * Reads the store catalogue through the injected IDataService, covering sections, section
 * contents, single items and item lists by code, category listings and keyword search. Most
 * queries come in a full and a Bare form that call the same endpoint with the same arguments and
 * differ only in the type the response is read into. Because of this, a change to an endpoint name
 * or its arguments has to be made in both forms. Numeric ids go out as invariant-culture strings
 * and category types as their underlying numeric value. The lookups by a list of codes go to the
 * "CartItems" service instead of this class's own service name.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Models;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Services;
using Core.FE.Services.Abstractions.Interfaces;
using Core.FE.Enums;
using EnumsNET;


namespace PrinoTec.Shared.Services.Api.OnlineStore
{
    public sealed class SectionsService : BaseService, ISectionsService
    {
        public SectionsService(IDataService dataService) : base(dataService, "Sections")
        {
        }

        /// <summary>
        /// Returns every section for the account in the full SectionDto shape. GetSectionsBare
        /// calls the same endpoint with the same argument.
        /// </summary>
        public async Task<SectionDto[]> GetSections(long accountId)
        {
            var before = Stopwatch.GetTimestamp();
            var result = await DataService.Get<SectionDto[]>(BaseServiceName, "GetSections", new { accountId = accountId.ToString(System.Globalization.CultureInfo.InvariantCulture) }).ConfigureAwait(false);
            var after = Stopwatch.GetTimestamp();
            return result;
        }
        
        public async Task<SectionDtoBare[]> GetSectionsBare(long accountId)
        {
            var before = Stopwatch.GetTimestamp();
            var result = await DataService.Get<SectionDtoBare[]>(BaseServiceName, "GetSections", new { accountId = accountId.ToString(System.Globalization.CultureInfo.InvariantCulture) }).ConfigureAwait(false);
            var after = Stopwatch.GetTimestamp();
            return result;
        }

        /// <summary>
        /// A null item code throws before any request. The account id narrows the lookup to that
        /// account's catalogue on the endpoint side.
        /// </summary>
        public Task<ItemDef> GetItemByCode(long accountId, string itemCode)
        {
            if (itemCode == null) throw new ArgumentNullException(nameof(itemCode));
            return DataService.Get<ItemDef>(BaseServiceName, "GetItemByCode", new { accountId = accountId.ToString(System.Globalization.CultureInfo.InvariantCulture), itemCode });
        }

        public Task<ItemDefDtoBare> GetItemByCodeBare(long accountId, string itemCode)
        {
            if (itemCode == null) throw new ArgumentNullException(nameof(itemCode));
            return DataService.Get<ItemDefDtoBare>(BaseServiceName, "GetItemByCode", new { accountId = accountId.ToString(System.Globalization.CultureInfo.InvariantCulture), itemCode });
        }

        /// <summary>
        /// The code array itself is posted as the request body, with no account id. This is why a
        /// null array is rejected here, while an empty array is still sent.
        /// </summary>
        public Task<ItemDef[]> GetItemsByCodes(string[] itemCodes)
        {
            if (itemCodes == null) throw new ArgumentNullException(nameof(itemCodes));
            return DataService.Post<ItemDef[]>("CartItems", "GetListOfCartItems", itemCodes);
        }

        public Task<ItemDefDtoBare[]> GetItemsByCodesBare(string[] itemCodes)
        {
            if (itemCodes == null) throw new ArgumentNullException(nameof(itemCodes));
            return DataService.Post<ItemDefDtoBare[]>("CartItems", "GetListOfCartItems", itemCodes);
        }

        /// <summary>
        /// The category type is sent as its underlying value, so a member whose value is 2 goes out
        /// as "2". Renumbering the enum therefore changes what the endpoint receives.
        /// </summary>
        public Task<ItemDef[]> GetCategoryItems(long accountId, CategoryType categoryType, string categoryCode)
        {
            if (categoryCode == null) throw new ArgumentNullException(nameof(categoryCode));
            return DataService.Get<ItemDef[]>(BaseServiceName, "GetListOfItems", new { accountId = accountId.ToString(System.Globalization.CultureInfo.InvariantCulture), categoryType = categoryType.AsString(EnumFormat.UnderlyingValue), categoryCode });
        }

        public Task<ItemDefDtoBare[]> GetCategoryItemsBare(long accountId, CategoryType categoryType, string categoryCode)
        {
            if (categoryCode == null) throw new ArgumentNullException(nameof(categoryCode));
            return DataService.Get<ItemDefDtoBare[]>(BaseServiceName, "GetListOfItems", new { accountId = accountId.ToString(System.Globalization.CultureInfo.InvariantCulture), categoryType = categoryType.AsString(EnumFormat.UnderlyingValue), categoryCode });
        }

        /// <summary>
        /// This overload also sends a section id and reads the reply as items plus filter data. It
        /// still calls the same GetListOfItems endpoint as the three-argument form.
        /// </summary>
        public Task<ItemsAndFiltersDataDto> GetCategoryItems(long accountId, long sectionId, CategoryType categoryType, string categoryCode)
        {
            if (categoryCode == null) throw new ArgumentNullException(nameof(categoryCode));
            return DataService.Get<ItemsAndFiltersDataDto>(BaseServiceName, "GetListOfItems", new { accountId = accountId.ToString(System.Globalization.CultureInfo.InvariantCulture), sectionId = sectionId.ToString(System.Globalization.CultureInfo.InvariantCulture), categoryType = categoryType.AsString(EnumFormat.UnderlyingValue), categoryCode });
        }

        public Task<ItemsAndFiltersDataDtoBare> GetCategoryItemsBare(long accountId, long sectionId, CategoryType categoryType, string categoryCode)
        {
            if (categoryCode == null) throw new ArgumentNullException(nameof(categoryCode));
            return DataService.Get<ItemsAndFiltersDataDtoBare>(BaseServiceName, "GetListOfItems", new { accountId = accountId.ToString(System.Globalization.CultureInfo.InvariantCulture), sectionId = sectionId.ToString(System.Globalization.CultureInfo.InvariantCulture), categoryType = categoryType.AsString(EnumFormat.UnderlyingValue), categoryCode });
        }

        /// <summary>
        /// Unlike the other ids, the section id is already a string and is sent unchanged. Null is
        /// rejected here, while an empty string is not.
        /// </summary>
        public async Task<SectionDto> GetSectionItems(long accountId, string sectionId)
        {
            if (sectionId == null) throw new ArgumentNullException(nameof(sectionId));
            var before = Stopwatch.GetTimestamp();
            var result = await DataService.Get<SectionDto>(BaseServiceName, "GetAllSectionItems", new { accountId = accountId.ToString(System.Globalization.CultureInfo.InvariantCulture), sectionId }).ConfigureAwait(false);
            var after = Stopwatch.GetTimestamp();
            return result;
        }

        public async Task<SectionDtoBare> GetSectionItemsBare(long accountId, string sectionId)
        {
            if (sectionId == null) throw new ArgumentNullException(nameof(sectionId));
            var before = Stopwatch.GetTimestamp();
            var result = await DataService.Get<SectionDtoBare>(BaseServiceName, "GetAllSectionItems", new { accountId = accountId.ToString(System.Globalization.CultureInfo.InvariantCulture), sectionId }).ConfigureAwait(false);
            var after = Stopwatch.GetTimestamp();
            return result;
        }

        /// <summary>
        /// Searches the account's items by name through the GetItemByName endpoint. A null keyword
        /// throws, while an empty keyword is still sent.
        /// </summary>
        public Task<ItemDef[]> Search(long accountId, string keyword)
        {
            if (keyword == null) throw new ArgumentNullException(nameof(keyword));
            return DataService.Get<ItemDef[]>(BaseServiceName, "GetItemByName", new { accountId = accountId.ToString(System.Globalization.CultureInfo.InvariantCulture), keyword });
        }

        public Task<ItemDefDtoBare[]> SearchBare(long accountId, string keyword)
        {
            if (keyword == null) throw new ArgumentNullException(nameof(keyword));
            return DataService.Get<ItemDefDtoBare[]>(BaseServiceName, "GetItemByName", new { accountId = accountId.ToString(System.Globalization.CultureInfo.InvariantCulture), keyword });
        }
    }
}
