using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore
{
    /// <summary>
    /// Each query comes in two forms. One returns full models such as ItemDef, SectionDto and
    /// ItemsAndFiltersDataDto. The Bare form returns the matching DtoBare type, so when a query
    /// changes, both forms need the same change. Every query takes accountId except GetItemsByCodes
    /// and GetItemsByCodesBare. sectionId is a long in GetCategoryItems but a string in
    /// GetSectionItems, so callers must pass each form separately. The two GetCategoryItems
    /// overloads differ by sectionId and by result type: one returns items alone, the other items
    /// with filters. All results are nullable, so null is separate from an empty array.
    /// </summary>
    public interface ISectionsService
    {
        /// <summary>
        /// Get a list of sections for account.
        /// </summary>
        /// <param name="accountId"></param>
        /// <returns></returns>
        Task<SectionDto[]?> GetSections(long accountId);

        /// <summary>
        /// Get a list of sections for account.
        /// </summary>
        /// <param name="accountId"></param>
        /// <returns></returns>
        Task<SectionDtoBare[]?> GetSectionsBare(long accountId);

        /// <summary>
        /// Get item by its code.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="itemCode"></param>
        /// <returns></returns>
        Task<ItemDef?> GetItemByCode(long accountId, string itemCode);

        /// <summary>
        /// Get item by its code.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="itemCode"></param>
        /// <returns></returns>
        Task<ItemDefDtoBare?> GetItemByCodeBare(long accountId, string itemCode);

        /// <summary>
        /// Gets items by list of codes.
        /// </summary>
        /// <param name="itemCodes"></param>
        /// <returns></returns>
        Task<ItemDef[]?> GetItemsByCodes(string[] itemCodes);

        /// <summary>
        /// Gets items by list of codes.
        /// </summary>
        /// <param name="itemCodes"></param>
        /// <returns></returns>
        Task<ItemDefDtoBare[]?> GetItemsByCodesBare(string[] itemCodes);

        /// <summary>
        /// Get items filtered by criteria and search term.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="categoryType"></param>
        /// <param name="categoryCode"></param>
        /// <returns></returns>
        Task<ItemDef[]?> GetCategoryItems(long accountId, CategoryType categoryType, string categoryCode);

        /// <summary>
        /// Get items filtered by criteria and search term.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="categoryType"></param>
        /// <param name="categoryCode"></param>
        /// <returns></returns>
        Task<ItemDefDtoBare[]?> GetCategoryItemsBare(long accountId, CategoryType categoryType, string categoryCode);

        /// <summary>
        /// Get items filtered by criteria and search term.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="sectionId"></param>
        /// <param name="categoryType"></param>
        /// <param name="categoryCode"></param>
        /// <returns></returns>
        Task<ItemsAndFiltersDataDto?> GetCategoryItems(long accountId, long sectionId, CategoryType categoryType, string categoryCode);

        /// <summary>
        /// Get items filtered by criteria and search term.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="sectionId"></param>
        /// <param name="categoryType"></param>
        /// <param name="categoryCode"></param>
        /// <returns></returns>
        Task<ItemsAndFiltersDataDtoBare?> GetCategoryItemsBare(long accountId, long sectionId, CategoryType categoryType, string categoryCode);

        /// <summary>
        /// Get items filtered by criteria and search term.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="sectionId"></param>
        /// <returns></returns>
        Task<SectionDto?> GetSectionItems(long accountId, string sectionId);

        /// <summary>
        /// Get items filtered by criteria and search term.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="sectionId"></param>
        /// <returns></returns>
        Task<SectionDtoBare?> GetSectionItemsBare(long accountId, string sectionId);

        /// <summary>
        /// Search in items for a keyword.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        Task<ItemDef[]?> Search(long accountId, string keyword);

        /// <summary>
        /// Search in items for a keyword.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        Task<ItemDefDtoBare[]?> SearchBare(long accountId, string keyword);
    }
}
