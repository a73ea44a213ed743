/*
 * Lists customers in a server-paged MudBlazor data grid for the current region and opens a dialog
 * to add a customer. Search, the Enter key, a changed request and a region change each reload the
 * grid, which calls ServerReload to fill paging, sort, region and search text on the shared
 * request before fetching a page. Each search cancels the previous token, so a late response from
 * an older search is dropped. Billing regions under the current region are fetched on every region
 * change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Contracts.BillingRegions;
using Common.Contracts.Customers;
using AdminSite.Features.Customers.Components;
using AdminSite.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace AdminSite.Features.Customers;

[Authorize]
[Authorize(Policy = "read:customers")]
[Route("/customers")]
public partial class List : LinenHubComponentBase
{
    #region Properties

    private int _rowsPerPage = 10;
    private string? _searchString;
    private CancellationTokenSource _cts = new();
    private List<ListBillingRegionResponse> _billingRegions = new List<ListBillingRegionResponse>();
    /// <summary>
    /// Only Enabled is set here: ServerReload overwrites paging, sort, region, search and IsStaff
    /// on each call, and OnRequestChanged replaces the whole object.
    /// </summary>
    private ListCustomersRequest _request = new ListCustomersRequest()
    {
        Enabled = true,
    };
    private readonly List<BreadcrumbItem> _breadCrumbs = new()
    {
        new BreadcrumbItem("Home", href: "/"),
        new BreadcrumbItem("Customers", null, true),
    };
    private MudDataGrid<ListCustomersResponse>? _dataGrid;

    #endregion

    #region Event Handlers

    private async Task Search()
    {
        // Cancels any call that still holds the old token before a new source is made, so only the
        // newest search fills the grid.
        await _cts.CancelAsync();
        _cts = new CancellationTokenSource();
        if (_dataGrid is not null)
        {
            await _dataGrid.ReloadServerData();
        }
    }

    private void InvokeAddDialog()
    {
        // The dialog takes the region view it opens in: no current region in the all-regions view.
        var parameters = new DialogParameters
        {
            { "CurrentRegion", IsAllRegionSelected() ? null : CurrentRegion },
            { "AllowedRegions", AllowedRegions },
        };
        
        var dialogOptions = new DialogOptions()
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Medium,
            FullWidth = true,
            BackdropClick = false,
            BackgroundClass = "blur-background"
        };
        
        DialogService.Show<AddCustomerDialogue>("Add Customer", parameters, dialogOptions);
    }

    #endregion

    #region Overrides

    protected override async Task OnRegionReadyOrChangedAsync(bool firstLoad)
    {
        // No reload is forced on the first load; later region changes refresh the grid for the new
        // region.
        if (_dataGrid is not null && !firstLoad)
        {
            await _dataGrid.ReloadServerData();
        }
        
        var billingRegionsResponse = (await LinenHubClient.BillingRegions.List(new ListBillingRegionRequest()
        {
            ParentRegionId = GetCurrentRegionIdOrDefault()
        })).Data;
        
        // When Data is null, the billing regions loaded earlier stay in place.
        if (billingRegionsResponse != null)
        {
            _billingRegions = billingRegionsResponse.ToList();
        }
    }

    #endregion
    
    private async Task KeyDownHandler(KeyboardEventArgs args)
    {
        if (args.Key == "Enter")
            await Search();
    }

    private async Task OnRequestChanged(ListCustomersRequest value)
    {
        _request = value;
        if (_dataGrid is not null)
        {
            await _dataGrid.ReloadServerData();
        }
    }

    private async Task<GridData<ListCustomersResponse>> ServerReload(GridState<ListCustomersResponse> state)
    {
        try
        {
            // Polls every 100 ms, so the request is only built once Ready is true.
            while (!Ready)
            {
                await Task.Delay(100);
            }

            _request.PageSize = state.PageSize;
            // The grid counts pages from zero and the API from one, so grid page 0 asks for
            // PageNumber 1.
            _request.PageNumber = state.Page + 1;
            _request.IsStaff = false;
            _request.RegionId = GetCurrentRegionIdOrDefault();
            _request.SearchString = _searchString;
            _request.SortBy = state.SortDefinitions.FirstOrDefault()?.SortBy;
            // Only the first sort definition is sent; with no sort chosen, SortDescending falls
            // back to true.
            _request.SortDescending = state.SortDefinitions.FirstOrDefault()?.Descending ?? true;
            
            var result = await LinenHubClient.Customers.List(_request, _cts.Token);
            
            if (result.Data is not null)
            {
                return new GridData<ListCustomersResponse>
                {
                    TotalItems = result.TotalCount,
                    Items = result.Data
                };
            }
        }
        catch (OperationCanceledException)
        {
            // ignored: a newer search cancelled this request.
        }
        catch (Exception e)
        {
            // A failed call is reported, so it does not pass for an empty result.
            ShowDefaultError(e.Message);
        }
        
        // Reached on cancellation, on error or when Data is null, so the grid shows an empty page
        // with a total of zero.
        return new GridData<ListCustomersResponse>
        {
            TotalItems = 0,
            Items = new List<ListCustomersResponse>()
        };
    }
}
