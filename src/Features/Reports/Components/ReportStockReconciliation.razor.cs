/*
 * Loads a stock reconciliation report for one portal over a date range and lets the user download
 * it as a CSV file. When the region is ready or changes, it reloads the portals, picks the first
 * one and clears earlier results. RunReport fetches the rows and the product names. Discrepancies
 * compares each row with the row before it, per SKU, and SaveReport downloads the loaded data.
 */
using AdminSite.Features.Reports.Models;
using AdminSite.Models;
using Common.Contracts.Devices;
using Common.Contracts.Regions;
using Common.Contracts.Reports;
using Microsoft.AspNetCore.Authorization;
using System.Net.Http.Json;

namespace AdminSite.Features.Reports.Components;

[Authorize]
public partial class ReportStockReconciliation : LinenHubComponentBase
{
    private AdminSite.Components.PortalSelectionComponent? _portalSelection;
    private StockReconciliationFilter _reportFilter = new StockReconciliationFilter();
    /// <summary>
    /// Placeholder portal with Id 0, kept until a region load finds at least one portal.
    /// </summary>
    private ListDeviceResponse _currentPortal = new ListDeviceResponse { Id = 0, Name = "" };
    private List<ListDeviceResponse> _portals = new List<ListDeviceResponse>();
    /// <summary>
    /// Product id to name map taken from the report's meta. ClearTable empties it along with the
    /// rows.
    /// </summary>
    private Dictionary<int, string> _skus = new Dictionary<int, string>();
    // table data
    private List<Common.Contracts.Reports.Stock.StockReportResponse.StockRecData>? _stockReconciliations = null;
    private Common.Contracts.Reports.Stock.StockReportResponse? _stockReconciliationData = null;

    [Microsoft.AspNetCore.Components.Inject]
    public required Blazor.DownloadFileFast.Interfaces.IBlazorDownloadFileService BlazorDownloadFileService { get; set; }
    /// <summary>
    /// Portals are reloaded before the first one is chosen. If the list is empty, the previous
    /// portal stays selected. Results are cleared so that rows from another region or portal are
    /// not shown.
    /// </summary>
    protected override async Task OnRegionReadyOrChangedAsync(bool firstLoad)
    {   
        await UpdatePortals();
        if (_portals.Count > 0)
        {
            _currentPortal = _portals.First();
        }
        ClearTable();
        StateHasChanged();
    }
    private async Task UpdatePortals()
    {
        // Only one page of up to 20 devices is requested. The type filter runs after that, so
        // fewer than 20 may remain.
        var portalsResult = await LinenHubClient.Devices.List(new ListDeviceRequest
        {
            RegionId = GetCurrentRegionIdOrDefault(),
            PageSize = 20
        });
        if (portalsResult.Data != null)
        {
            _portals = portalsResult.Data.ToList();
        }
        // If Data is null, the previous list is kept and filtered again.
        _portals = _portals.Where(x => x.TypeCode == 1 || x.TypeCode == 2).ToList();
    }
    private void ClearTable()
    {
        _stockReconciliationData = null;
        _stockReconciliations = null;
        _skus.Clear();

    }
    private void PortalChanged(int portalId)
    {
        // First throws if the id is not in _portals.
        _currentPortal = _portals.First(portal => portal.Id == portalId);
        _reportFilter.PortalId = portalId;
        ClearTable();
    }

    protected async Task RunReport()
    {
        // Update filter to match PortalSelectionComponent
        if (_portalSelection != null)
        {
            // The selection component's value overrides any PortalId already set on the filter.
            _reportFilter.PortalId = _portalSelection.PortalId;
        }

        // Dates are sent as yyyy-MM-dd strings, with the time of day dropped.
        _stockReconciliationData = await LinenHubClient.Reports.GetStockRecReport(new Common.Contracts.Reports.Stock.StockReportRequest
        {
            PortalId = _reportFilter.PortalId,
            StartDate = _reportFilter.FromDate.Date.ToString("yyyy-MM-dd"),
            EndDate = _reportFilter.ToDate.Date.ToString("yyyy-MM-dd")
        });
        _stockReconciliations = _stockReconciliationData.Data;
        // Falls back to an empty map when the response has no product data.
        _skus = _stockReconciliationData?.Meta.Products ?? new Dictionary<int, string>();
    }

    private int Discrepancies(Common.Contracts.Reports.Stock.StockReportResponse.StockRecData item, int skuIndex)
    {
        if (_stockReconciliations == null)
        {
            return 0;
        }
        // The first row, or an item not found (IndexOf gives -1), yields 0. Example: previous
        // inventory 10, pickup 3 and inventory 8 give -10 + 3 + 8 = 1.
        var indexOfItem = _stockReconciliations.IndexOf(item);
        if (indexOfItem > 0 && skuIndex >= 0 && indexOfItem < _stockReconciliations.Count())
        {
            // Discrepancy = -1 * Inventory(n - 1) + Pickup(n) + Inventory(n)
            return
                (-1 * _stockReconciliations[indexOfItem - 1].InventoryList[skuIndex])
                + _stockReconciliations[indexOfItem].PickupList[skuIndex]
                + _stockReconciliations[indexOfItem].InventoryList[skuIndex];
        }
        return 0;
    }

    private bool IsFirstItem(Common.Contracts.Reports.Stock.StockReportResponse.StockRecData item)
    {
        return _stockReconciliations != null && _stockReconciliations.IndexOf(item) == 0;
    }

    protected async Task SaveReport()
    {
        // Does nothing until a report has been loaded.
        var csv = _stockReconciliationData?.ToCsvBytes();
        if (csv != null)
        {
            await BlazorDownloadFileService.DownloadFileAsync(_reportFilter.DefaultFilename(CurrentRegion?.Id), csv);
        }
    }
}
