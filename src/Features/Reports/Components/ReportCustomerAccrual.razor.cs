/*
 * Builds a customer invoice accrual report and downloads it as a CSV file. When the region becomes
 * ready or changes, the component copies the current region onto the filter and reloads the
 * billing regions under it. SaveReport then sends the chosen billing region and date range as a
 * request. If the response has no rows it reports "No data found"; otherwise it converts the
 * response to CSV bytes and hands them to the download service.
 */
using Blazor.DownloadFileFast.Interfaces;
using Common.Contracts.BillingRegions;
using Common.Contracts.Reports.CustomersInvoiceAccrualReport;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using AdminSite.Features.Reports.Models;
using AdminSite.Models;

namespace AdminSite.Features.Reports.Components
{
    [Authorize]
    public partial class ReportCustomerAccrual : LinenHubComponentBase
    {
        private List<ListBillingRegionResponse> _billingRegions = new List<ListBillingRegionResponse>();
        private ListBillingRegionResponse _billingRegion;
        private CustomerAccrualFilter _reportFilter = new CustomerAccrualFilter();

        [Inject]
        private IBlazorDownloadFileService BlazorDownloadFileService { get; set; }

        protected override async Task OnRegionReadyOrChangedAsync(bool firstload)
        {
            _reportFilter.RegionId = GetCurrentRegionId();
            await GetData();
            StateHasChanged();
        }

        private async Task GetData()
        {
            // If the response Data is null, the list becomes null rather than empty.
            _billingRegions = (await LinenHubClient.BillingRegions.List(
                    new ListBillingRegionRequest { ParentRegionId = GetCurrentRegionIdOrDefault() })).Data?.ToList();
        }

        async Task SaveReport()
        {
            //get data into CSV and download
            _reportFilter.BillingRegionId = _billingRegion?.Id ?? 0;

            var request = new CustomersInvoiceAccrualRequest()
            {
                BillingRegionId = _reportFilter.BillingRegionId == 0? null : _reportFilter.BillingRegionId,
                StartDate = _reportFilter.FromDate,
                EndDate = _reportFilter.ToDate
            };

            var response = await LinenHubClient.Reports.GetCustomersInvoiceAccrualReport(request);
            if (response.Data.Count == 0)
            {
               SnackbarService.Add("No data found", Severity.Error);
                return;
            }

            var file = response.ToCSVBytes();

            await BlazorDownloadFileService.DownloadFileAsync(_reportFilter.DefaultFilename, file, "text/csv");

            SnackbarService.Add("Report Downloaded", Severity.Success);
        }
    }
}
