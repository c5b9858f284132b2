using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using System;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore
{
    /// <summary>
    /// This manager controls managing sections for parent types and items for child types.
    /// </summary>
    public interface ISectionsManager
    {
        /// <summary>
        /// Sections changed event.
        /// </summary>
        event EventHandler<SectionsChangedEvent> SectionsChanged;

        /// <summary>
        /// Check if sections are loaded from the server and exists in local faster retrieval.
        /// </summary>
        /// <returns></returns>
        bool IsSectionsLoaded();


        /// <summary>
        /// Checks if sections are loaded, if it exists will return false, otherwise this will request from server.
        /// </summary>
        /// <returns></returns>
        Task EnsureSectionsLoaded();

        /// <summary>
        /// Refreshes the sections with the latest sections from the server.
        /// </summary>
        /// <returns></returns>
        Task RefreshSections();

        /// <summary>
        /// Get list of sections.
        /// </summary>
        /// <returns></returns>
        SectionDto[]? GetSections();

        /// <summary>
        /// Get list of sections.
        /// </summary>
        /// <returns></returns>
        SectionDtoBare[]? GetSectionsBare();

        /// <summary>
        /// Get item by code.
        /// </summary>
        /// <param name="itemCode"></param>
        /// <returns></returns>
        Task<ItemDef?> GetItemByCode(string itemCode);

        /// <summary>
        /// Get item by code.
        /// </summary>
        /// <param name="itemCode"></param>
        /// <returns></returns>
        Task<ItemDefDtoBare?> GetItemByCodeBare(string itemCode);

        /// <summary>
        /// Get items using category parent parameters like category type and code.
        /// </summary>
        /// <param name="categoryType"></param>
        /// <param name="categoryCode"></param>
        /// <returns></returns>
        Task<ItemDef[]?> GetCategoryItems(CategoryType categoryType, string categoryCode);

        /// <summary>
        /// Get items using category parent parameters like category type and code.
        /// </summary>
        /// <param name="categoryType"></param>
        /// <param name="categoryCode"></param>
        /// <returns></returns>
        Task<ItemDefDtoBare[]?> GetCategoryItemsBare(CategoryType categoryType, string categoryCode);

        /// <summary>
        /// Get items using section and category parent parameters like category type and code.
        /// </summary>
        /// <param name="sectionId"></param>
        /// <param name="categoryType"></param>
        /// <param name="categoryCode"></param>
        /// <returns></returns>
        Task<ItemsAndFiltersDataDto?> GetCategoryItems(long sectionId, CategoryType categoryType, string categoryCode);

        /// <summary>
        /// Get items using section and category parent parameters like category type and code.
        /// </summary>
        /// <param name="sectionId"></param>
        /// <param name="categoryType"></param>
        /// <param name="categoryCode"></param>
        /// <returns></returns>
        Task<ItemsAndFiltersDataDtoBare?> GetCategoryItemsBare(long sectionId, CategoryType categoryType, string categoryCode);

        /// <summary>
        /// Get items using item's parent parameters like fixed category id.
        /// </summary>
        /// <param name="sectionId"></param>
        /// <returns></returns>
        Task<SectionDto?> GetSectionItems(string sectionId);

        /// <summary>
        /// Get items using item's parent parameters like fixed category id.
        /// </summary>
        /// <param name="sectionId"></param>
        /// <returns></returns>
        Task<SectionDtoBare?> GetSectionItemsBare(string sectionId);

        /// <summary>
        /// Search for items with keyword.
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        Task<ItemDef[]?> Search(string keyword);

        /// <summary>
        /// Search for items with keyword.
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        Task<ItemDefDtoBare[]?> SearchBare(string keyword);
    }
}
