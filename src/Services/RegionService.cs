/*
 * Tracks which region the admin user is working in and which regions they may use. The full region
 * list is fetched from the API client on first need and kept in memory. The allowed ids come from
 * a JSON integer array in an authentication claim and are intersected with that list. The current
 * region id is held in a field and in browser local storage, and every call to
 * SetCurrentRegionAsync raises RegionChanged. Services are resolved from a new scope per call,
 * which is disposed when the call ends.
 */
using Blazored.LocalStorage;
using Common.Clients.LinenHub;
using AdminSite.Models;
using Common.Contracts.Regions;
using Microsoft.AspNetCore.Components.Authorization;
using System.Linq;
using System.Security.Claims;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace AdminSite.Services;

public class RegionService : IRegionService
{
    private readonly IServiceProvider _serviceProvider;
    private const string CurrentRegionKey = "CurrentRegion";
    private List<ListRegionResponse> _allRegions;
    private List<int> _allowedRegionsIds;
    private int _currentRegionId;
    /// <summary>
    /// Static, so one lock is shared by every instance; it serializes the lazy loading of the
    /// cached lists.
    /// </summary>
    private static SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

    public RegionService(IServiceProvider serviceProvider)
    {
        this._serviceProvider = serviceProvider;
        // Holds the all-regions value until a stored choice is read or a new one is set.
        this._currentRegionId = (int)RegionConstants.All;
    }

    public event EventHandler<RegionChangedEventArgs>? RegionChanged;

    public bool IsAllRegionSelected()
    {
        return _currentRegionId == (int)RegionConstants.All;
    }
    public async Task<ListRegionResponse> GetCurrentRegionObject()
    {
        await _semaphore.WaitAsync();
        try
        {
            if (_allRegions == null)
            {
                _allRegions = await GetAllRegions();
            }
        }
        finally
        {
            _semaphore.Release();
        }
        // The stored id is read after the lock is released; the result is null when no loaded
        // region has that id.
        var currentRegionId = await GetCurrentRegionIdAsync();
        return _allRegions?.FirstOrDefault(r => r.Id == currentRegionId);
    }

    public async Task<ListRegionResponse> GetRegionObject(int regionId)
    {
        if (_allRegions == null)
        {
            _allRegions = await GetAllRegions();
        }
        return _allRegions?.FirstOrDefault(r => r.Id == regionId);
    }

    public async Task SetCurrentRegionAsync(int regionId)
    {
        using var scope = _serviceProvider.CreateScope();
        var localStorage = scope.ServiceProvider.GetRequiredService<ILocalStorageService>();
        // The field is set before the storage write so the event raised below reports the new id,
        // and the event fires only after the write completes.
        _currentRegionId = regionId;
        await localStorage.SetItemAsync(CurrentRegionKey, _currentRegionId);
        RegionStateChanged();
    }

    public async Task<List<ListRegionResponse>?> GetAllowedRegions()
    {
        await _semaphore.WaitAsync();
        try
        {
            // The full list must be loaded first, because GetAllowedRegionIds filters against it.
            if (_allRegions == null)
            {
                _allRegions = await GetAllRegions();
            }
            // A null result leaves the field null, so the claim is read again on the next call.
            if (_allowedRegionsIds == null)
            {
                _allowedRegionsIds = await GetAllowedRegionIds();
            }
        }
        finally
        {
            _semaphore.Release();
        }
        // With no allowed ids this returns an empty list. Example: a claim of [1,3,9] with loaded
        // regions 1, 2 and 3 gives ids [1,3] and returns regions 1 and 3.
        return _allRegions?.Where(r => _allowedRegionsIds != null && _allowedRegionsIds.Contains(r.Id)).ToList();
    }

    private async Task<List<int>?> GetAllowedRegionIds()
    {
        using var scope = _serviceProvider.CreateScope();
        var provider = scope.ServiceProvider.GetRequiredService<AuthenticationStateProvider>();
        var authState = await provider.GetAuthenticationStateAsync();
        var allowedRegionsClaim =
            authState.User.Claims.FirstOrDefault(c => c.Type == "https://rennedex.io/allowedRegions");
        if (allowedRegionsClaim == null)
        {
            return null;
        }

        // The claim value is parsed as a JSON array of integers; an empty array is treated the
        // same as a missing claim.
        int[]? allowedRegionIds = JsonConvert.DeserializeObject<int[]>(allowedRegionsClaim.Value);
        if (allowedRegionIds == null || allowedRegionIds.Length == 0)
        {
            return null;
        }
        return _allRegions?.Where(r => allowedRegionIds.Contains<int>(r.Id)).Select(r => r.Id).ToList();
    }

    private async Task<int> GetCurrentRegionIdAsync()
    {
        using var scope = _serviceProvider.CreateScope();
        var localStorage = scope.ServiceProvider.GetRequiredService<ILocalStorageService>();
        int? result = await localStorage.GetItemAsync<int?>(CurrentRegionKey);
        if (result == null)
        {
            // Persisting the default also raises RegionChanged, even though nothing was chosen.
            await SetCurrentRegionAsync((int)RegionConstants.All);
        }
        // The stored choice is the current one, so IsAllRegionSelected agrees with it after a reload.
        return _currentRegionId = result ?? (int)RegionConstants.All;
    }

    private void RegionStateChanged()
    {
        RegionChanged?.Invoke(this, new RegionChangedEventArgs(_currentRegionId));
    }

    private async Task<List<ListRegionResponse>?> GetAllRegions()
    {
        using var scope = _serviceProvider.CreateScope();
        var apiClient = scope.ServiceProvider.GetRequiredService<ILinenHubApiClient>();
        var apiResult = await apiClient.Regions.List(new ListRegionRequest());
        IEnumerable<ListRegionResponse>? data = apiResult.Data;
        // A null Data becomes an empty list, so the cache is non-null after the first fetch and is
        // not fetched again.
        return data != null ? data.ToList() : new List<ListRegionResponse>();
    }
}

/// <summary>
/// Carries the region id that became current when RegionChanged fires.
/// </summary>
public class RegionChangedEventArgs(int newRegion) : EventArgs
{
    public int NewRegion { get; } = newRegion;
}
