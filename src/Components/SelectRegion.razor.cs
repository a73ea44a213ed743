/*
 * Region picker whose label reads "All" when every region is selected, otherwise the current
 * region's name or a prompt; choosing a region passes its id to the region service.
 */
using System.Threading.Tasks;
using AdminSite.Models;
using AdminSite.Services;
using Blazored.LocalStorage;
using Common.Contracts.Regions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;

namespace AdminSite.Components;

[Authorize]
public partial class SelectRegion : LinenHubComponentBase
{
    [Inject]
    public required IRegionService RegionService { get; set; }

    private string Label
    {
        get
        {
            return IsAllRegionSelected() ? "All" : CurrentRegion?.Name ?? "Select Region";
        }
    }

    public async Task UpdateRegion(int regionId)
    {
        await RegionService.SetCurrentRegionAsync(regionId);
    }
}
