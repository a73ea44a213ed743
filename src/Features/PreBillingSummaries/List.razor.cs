/*
 * Lists pre-billing summaries for the current region in a server-paged MudBlazor grid and lets the
 * user approve a selected batch. The grid fetches each page through ServerReload, which waits for
 * the base component's Ready flag and then writes paging and region onto the shared _request
 * before calling the API. RequestChanged swaps in a new filter request, and region changes also
 * reload the grid; both paths run ServerReload again. BulkApprove asks for confirmation, starts a
 * workflow with the selected ids as strings, then marks the same ids approved through the API and
 * reloads the grid.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdminSite.Models;
using AdminSite.Services;
using Common.Contracts.PreBillingSummaries;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ApiException = Refit.ApiException;

namespace AdminSite.Features.PreBillingSummaries
{
    [Authorize]
    [Authorize(Policy = "read:prebillingsummaries")]
    [Route("/prebillingsummary")]
    public partial class List : LinenHubComponentBase
    {
        private MudDataGrid<ListPreBillingSummariesResponse>? _dataGrid;
        private int _rowsPerPage = 10;
        /// <summary>
        /// Rows picked in the grid; BulkApprove reads only their Id values.
        /// </summary>
        private HashSet<ListPreBillingSummariesResponse> _selectedItems = [];
        private ListPreBillingSummariesRequest _request = new ListPreBillingSummariesRequest();

        private readonly List<BreadcrumbItem> _breadCrumbs =
        [
            new("Home", "/", false),
            new("Pre Billing Summaries", null, true),
        ];

        [Inject] public required IWorkflowService WorkflowClient { get; set; }

        
        private async Task RequestChanged(ListPreBillingSummariesRequest value)
        {
            System.Console.WriteLine("Request Changed");
            // The whole request object is replaced, but ServerReload overwrites its page size,
            // page number and region id, so any values the caller put in those fields are not
            // used.
            _request = value;

            if(_dataGrid is not null)
                await _dataGrid.ReloadServerData();
        }

        protected override async Task OnRegionReadyOrChangedAsync(bool firstLoad)
        {
            // Reloading here makes ServerReload run again, and it picks up the new region from
            // GetCurrentRegionIdOrDefault.
            if (_dataGrid is not null && !firstLoad)
                await _dataGrid.ReloadServerData();
        }

        private async Task<GridData<ListPreBillingSummariesResponse>> ServerReload(
            GridState<ListPreBillingSummariesResponse> state)
        {
            // An ApiException shows its errors; it, or a response with no data, falls through to an
            // empty grid with zero total items.
            try
            {
                // Let's wait to process requests until the application is ready and Region State has been fetched.
                while (!Ready) await Task.Delay(100);
                
                _request.PageSize = state.PageSize;
                // The grid counts pages from zero and the request counts from one, so grid page 0
                // is sent as PageNumber 1.
                _request.PageNumber = state.Page + 1;
                _request.RegionId = GetCurrentRegionIdOrDefault();

                var response = await LinenHubClient.PreBillingSummaries.List(_request);

                if (response.Data is not null)
                    return new GridData<ListPreBillingSummariesResponse>()
                        { TotalItems = response.TotalCount, Items = response.Data };
            }
            catch (ApiException ex)
            {
                ShowErrors(ex);
            }
            
            // Return empty grid if no data is returned.
            return new GridData<ListPreBillingSummariesResponse>(){TotalItems = 0, Items = new List<ListPreBillingSummariesResponse>()};
        }

        private async Task BulkApprove()
        {
            // With nothing selected, the method returns before any prompt or call.
            if(_selectedItems.Count == 0)
                return;
            
            var confirmation = await ShowMessageBox(
                "Approve Pre Billing Summaries?",
                $"Are you sure you want to approve the selected Pre Billing Summaries?",
                yesText: "Yes", cancelText: "No");
            
            // A dismissed box gives neither true nor false, so anything other than an explicit Yes
            // cancels.
            if (confirmation != true)
                return;
            
            // The workflow starts before the summaries are updated; if either call throws, the
            // error snackbar is shown and the grid is not reloaded.
            try
            {
                // Start Workflow
                await WorkflowClient.BulkApprovePreBillingSummary(_selectedItems.Select(x => x.Id.ToString()).ToList());
                
                // Update Prebilling Summaires
                await LinenHubClient.PreBillingSummaries.BulkApprove(new()
                {
                    Ids = _selectedItems.Select(x => x.Id).ToList()
                });
                
                // Show confirmation
                AddSnackbar($"Pre-Billing Summaries Approved.", severity: Severity.Success);
                
                // The reload re-fetches the current page, so the grid shows the state after
                // approval.
                if (_dataGrid is not null)
                    await _dataGrid.ReloadServerData();
            }
            catch
            {
                AddSnackbar($"Failed to Approve Pre-Billing Summaries.", severity: Severity.Error);
            }
        }
    }
}
