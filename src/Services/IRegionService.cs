/*
 * Contract for the current region: reading it or setting it by id, listing the allowed regions,
 * and a RegionChanged event for listeners.
 */
using Blazored.LocalStorage;
using Common.Contracts.Regions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AdminSite.Services;

public interface IRegionService
{
    event EventHandler<RegionChangedEventArgs> RegionChanged;

    bool IsAllRegionSelected();
    Task<ListRegionResponse?> GetCurrentRegionObject();
    Task<ListRegionResponse?> GetRegionObject(int regionId);
    Task SetCurrentRegionAsync(int regionId);
    Task<List<ListRegionResponse>> GetAllowedRegions();
}
