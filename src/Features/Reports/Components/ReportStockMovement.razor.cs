/*
 * Builds a stock movement report: the user picks a customer, billing region, date range and
 * summary or detail mode, the component fetches the report from the API, and it can save the
 * result as a CSV file. When the region changes, it reloads the billing regions under that region.
 * Running or changing the customer clears earlier results first, so the table and the saved file
 * never show stale data.
 */
using AdminSite.Models;
using Blazor.DownloadFileFast.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using static Common.Contracts.Reports.StockMovement.StockMovementResponse;
using AdminSite.Features.Reports.Models;
using Common.Contracts.BillingRegions;
using MudBlazor;
using AdminSite.Components;
using Common.Contracts.Reports.StockMovement;
using Common.Contracts.Customers;

namespace AdminSite.Features.Reports.Components;

[Authorize]
public partial class ReportStockMovement : LinenHubComponentBase
{
    [Inject] public required IBlazorDownloadFileService BlazorDownloadFileService { get; set; }

    private StockMovementFilter _reportFilter = new();
    private Dictionary<int, string> _skus = new();
    private List<StockMovementResponse.StockMovementData> _stockMovements = new();
    private List<ListBillingRegionResponse> _billingRegions = new();
    private int? _currentRegionId;
    private StockMovementResponse? _stockMovementData;
    CustomerSelectionComponent _customerSelection;
    ListBillingRegionResponse? _billingRegion;

    protected override async Task OnRegionReadyOrChangedAsync(bool firstLoad)
    {
        // The customer picker and the file name take the region id; the request leaves the region
        // out in the all-regions view.
        _reportFilter.RegionId = GetCurrentRegionId();
        _currentRegionId = GetCurrentRegionIdOrDefault();
        // Only billing regions whose parent is the current region are listed.
        var billingRegionsResponse = await LinenHubClient.BillingRegions.List(
            new ListBillingRegionRequest { ParentRegionId = GetCurrentRegionIdOrDefault() });

        // If the response has no data, the previous list of billing regions is kept.
        if (billingRegionsResponse.Data is not null)
        {
            _billingRegions = billingRegionsResponse.Data.ToList();
        }

        StateHasChanged();
    }

    private void CustomerChanged(ListCustomersResponse? customer)
    {
        // A cleared picker passes null, which removes the customer filter.
        _reportFilter.CustomerId =  customer?.Id;
        ClearTable();
    }

    /// <summary>
    /// Clears the response as well as both collections, so the table empties and SaveReport has
    /// nothing to save.
    /// </summary>
    private void ClearTable()
    {
        _stockMovementData = null;
        _stockMovements.Clear();
        _skus.Clear();
    }

    protected async Task RunReport()
    {
        ClearTable();
    
        // A billing region id of 0 is sent as null, which means no billing region filter. Dates
        // are sent as yyyy-MM-dd with the time of day dropped.
        var request = new StockMovementRequest
        {
            CustomerId = _reportFilter.CustomerId,
            BillingRegionId = _reportFilter.BillingRegionId == 0 ? null : _reportFilter.BillingRegionId,
            RegionId = _currentRegionId,
            StartDate = _reportFilter.FromDate.Date.ToString("yyyy-MM-dd"),
            EndDate = _reportFilter.ToDate.Date.ToString("yyyy-MM-dd")
        };


        // Both endpoints take the same request; DetailMode only chooses which one is called.
        if (!_reportFilter.DetailMode)
        {
            _stockMovementData = await LinenHubClient.Reports.GetStockMovementReport(
                request: request,
                cancellationToken: default);
        }
        else
        {
            _stockMovementData = await LinenHubClient.Reports.GetStockMovementDetailedReport(
                request: request,
                cancellationToken: default);
        }
        
        _stockMovements = _stockMovementData.Data;
        // Products maps product ids to names for the table and falls back to an empty dictionary.
        _skus = _stockMovementData?.Meta.Products ?? new();
    }

    protected async Task SaveReport()
    {
        var bytes = _stockMovementData?.ToCSVBytes(_reportFilter.DetailMode);
        // No bytes means there are no results from a run, so nothing is downloaded.
        if (bytes is null) { return; }

        await BlazorDownloadFileService.DownloadFileAsync(_reportFilter.DefaultFilename, bytes);
    }
}
