/*
 * Caches the store's section list and passes item, category, section and search lookups to the
 * sections service, each tagged with the current session's user id. The cache is filled lazily
 * through EnsureSectionsLoaded, which is guarded by a one-slot semaphore. It is reloaded when a
 * CategorySectionsUpdated Prism event arrives or the user logs out, and each reload raises
 * SectionsChanged with the lists from before and after. Dispose releases the semaphore and the
 * Prism subscription.
 */
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Shared.Extensions;
using Prism.Events;

using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Events;
using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;


namespace PrinoTec.Shared.Managers.OnlineStore;

public sealed class SectionsManager : ISectionsManager, IDisposable
{
    public SectionsManager(ISessionManager sessionManager, ILoginManager loginManager, ISectionsService sectionsService, IEventAggregator eventAggregator)
    {
        _sessionManager = sessionManager;
        _sectionsService = sectionsService;
        // A one-slot semaphore acts as an async lock, so concurrent EnsureSectionsLoaded callers
        // trigger a single load.
        _semaphore = new SemaphoreSlim(initialCount: 1, maxCount: 1);
        _categorySectionsUpdatedSubscriptionToken = eventAggregator.GetEvent<CategorySectionsUpdated>().Subscribe(OnSectionsChangedOnBackend);
        loginManager.LoginStatusChanged += LoginManager_LoginStatusChanged;
    }

    /// <summary>
    /// Declared async void so it can serve as an event callback. Reload failures are swallowed, so
    /// SectionsChanged still fires, and the new list is then whatever the cache held after the
    /// failed attempt.
    /// </summary>
    private async void OnSectionsChangedOnBackend()
    {
        // The list is snapshotted before the reload; GetSections returns an empty array rather
        // than null when nothing is cached.
        var oldSections = GetSections();
        try
        {
            await RefreshSections().ConfigureAwait(false);
        }
        // ReSharper disable once EmptyGeneralCatchClause
        catch (Exception)
        {
            // ignored
        }

        var sections = GetSections();
        SectionsChanged?.Invoke(this, new SectionsChangedEvent(oldSections, sections));
    }

    private void LoginManager_LoginStatusChanged(object? sender, LoginStatusChangedEvent e)
    {
        // Only LoggedOut triggers a reload; other login actions leave the cache as it is.
        if (e.CurrentStatus == Abstractions.Enums.LoginAction.LoggedOut)
            OnSectionsChangedOnBackend();
    }

    private readonly Core.FE.Managers.Abstractions.Interfaces.ISessionManager _sessionManager;
    private readonly ISectionsService _sectionsService;
    private readonly SemaphoreSlim _semaphore;
    private readonly SubscriptionToken _categorySectionsUpdatedSubscriptionToken;

    /// <summary>
    /// Null until the first successful refresh; IsSectionsLoaded treats this pair of fields as the
    /// loaded flag.
    /// </summary>
    private SectionDto[]? _sections;
    private SectionDtoBare[]? _sectionsBare;

    public event EventHandler<SectionsChangedEvent>? SectionsChanged;


    public void Dispose()
    {
        _semaphore.Dispose();
        _categorySectionsUpdatedSubscriptionToken.Dispose();
    }

    /// <summary>
    /// The attribute tells the compiler that both fields are non-null when this returns true.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.MemberNotNullWhen(true, nameof(_sections), nameof(_sectionsBare))]
    public bool IsSectionsLoaded()
    {
        return _sections != null && _sectionsBare != null;
    }

    /// <summary>
    /// Loads only on first use, so after one successful refresh later calls return at once. If the
    /// refresh throws, the semaphore is still released and the next call tries again.
    /// </summary>
    public async Task EnsureSectionsLoaded()
    {
        await _semaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            if (IsSectionsLoaded())
                return;

            await RefreshSections().ConfigureAwait(false);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Fetches sections for the current session's user id and overwrites the cache. The bare list
    /// is set to an empty array rather than fetched, so GetSectionsBare returns empty after any
    /// refresh. If either await throws, both fields keep their earlier values.
    /// </summary>
    public async Task RefreshSections()
    {
        var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
        _sections = await _sectionsService.GetSections(session.GetUidAsLong()).ConfigureAwait(false);
        _sectionsBare = Array.Empty<SectionDtoBare>();
    }

    /// <summary>
    /// Never returns null; an empty array stands for nothing loaded.
    /// </summary>
    public SectionDto[] GetSections()
    {
        return _sections ?? Array.Empty<SectionDto>();
    }

    public SectionDtoBare[] GetSectionsBare()
    {
        return _sectionsBare ?? Array.Empty<SectionDtoBare>();
    }

    /// <summary>
    /// These lookups are not cached: each call resolves the current session and passes its user id
    /// to the service.
    /// </summary>
    public async Task<ItemDef?> GetItemByCode(string itemCode)
    {
        var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
        return await _sectionsService.GetItemByCode(session.GetUidAsLong(), itemCode).ConfigureAwait(false);
    }

    public async Task<ItemDefDtoBare?> GetItemByCodeBare(string itemCode)
    {
        var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
        return await _sectionsService.GetItemByCodeBare(session.GetUidAsLong(), itemCode).ConfigureAwait(false);
    }

    public async Task<ItemDef[]> GetCategoryItems(CategoryType categoryType, string categoryCode)
    {
        var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
        return await _sectionsService.GetCategoryItems(session.GetUidAsLong(), categoryType, categoryCode).ConfigureAwait(false);
    }

    public async Task<ItemDefDtoBare[]> GetCategoryItemsBare(CategoryType categoryType, string categoryCode)
    {
        var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
        return await _sectionsService.GetCategoryItemsBare(session.GetUidAsLong(), categoryType, categoryCode).ConfigureAwait(false);
    }

    /// <summary>
    /// This overload is scoped to one section and returns items together with filter data.
    /// </summary>
    public async Task<ItemsAndFiltersDataDto> GetCategoryItems(long sectionId, CategoryType categoryType, string categoryCode)
    {
        var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
        return await _sectionsService.GetCategoryItems(session.GetUidAsLong(), sectionId, categoryType, categoryCode).ConfigureAwait(false);
    }

    public async Task<ItemsAndFiltersDataDtoBare> GetCategoryItemsBare(long sectionId, CategoryType categoryType, string categoryCode)
    {
        var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
        return await _sectionsService.GetCategoryItemsBare(session.GetUidAsLong(), sectionId, categoryType, categoryCode).ConfigureAwait(false);
    }

    public async Task<SectionDto> GetSectionItems(string sectionId)
    {
        var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
        return await _sectionsService.GetSectionItems(session.GetUidAsLong(), sectionId).ConfigureAwait(false);
    }

    public async Task<SectionDtoBare> GetSectionItemsBare(string sectionId)
    {
        var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
        return await _sectionsService.GetSectionItemsBare(session.GetUidAsLong(), sectionId).ConfigureAwait(false);
    }


    /// <summary>
    /// The keyword goes to the service unchanged, with no trimming or empty check here.
    /// </summary>
    public async Task<ItemDef[]> Search(string keyword)
    {
        var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
        return await _sectionsService.Search(session.GetUidAsLong(), keyword).ConfigureAwait(false);
    }

    public async Task<ItemDefDtoBare[]> SearchBare(string keyword)
    {
        var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
        return await _sectionsService.SearchBare(session.GetUidAsLong(), keyword).ConfigureAwait(false);
    }
}
