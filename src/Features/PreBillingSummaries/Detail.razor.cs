/*
 * Shows one pre-billing summary with its customer and the enabled event summaries in its date
 * range, and lets the user approve or void it. Loading runs as a chain: the summary gives the
 * customer id, and the customer id and the summary's dates filter the events. The product list
 * loaded alongside feeds description lookups by SKU. Approve and void confirm first, patch the
 * status remotely, then mirror it in the cached summary and raise StateChanged.
 */
using AdminSite.Components;
using AdminSite.Models;
using AdminSite.Services;
using Common.Contracts.Events;
using Common.Contracts.Products;
using Common.Contracts.Customers;
using Common.Contracts.Devices;
using Common.Contracts.PreBillingSummaries;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Common.Core.Models;

namespace AdminSite.Features.PreBillingSummaries
{
    [Authorize]
    [Route("/prebillingsummary/{id}")]
    [Authorize(Policy = "read:prebillingsummaries")]
    public partial class Detail : LinenHubComponentBase
    {
        #region Properties

        /// <summary>
        /// Used only in the approval path, before the status patch.
        /// </summary>
        [Inject]
        public required IWorkflowService WorkflowClient { get; set; }

        [Parameter]
        public string? Id { get; set; }

        [Parameter]
        public EventCallback<bool> StateChanged { get; set; }

        #endregion

        #region Lifecycle Methods

        protected override async Task OnInitializedAsync()
        {
            // Without a route id nothing loads, so the summary and customer stay null and the
            // lists stay empty.
            if (Id == null)
            {
                return;
            }

            // int.Parse throws if the route id is not an integer, so the route value must be
            // numeric.
            _preBillingSummary = await LinenHubClient.PreBillingSummaries.Get(new GetPreBillingSummaryRequest()
            {
                Id = int.Parse(Id)
            });

            _customer = await LinenHubClient.Customers.Get(new GetCustomerRequest()
            {
                Id = _preBillingSummary.CustomerId
            });

            // Only enabled events for this customer between the summary's start and end dates are
            // requested.
            var eventsRequest = new ListEventSummaryRequest()
            {
                CustomerId = _customer.Id,
                StartDate = _preBillingSummary.StartDate,
                EndDate = _preBillingSummary.EndDate,
                Enabled = true
            };

            var eventsResult = await LinenHubClient.Events.ListSummaries(eventsRequest);

            // Products are fetched only when event data came back; if it is null, both lists keep
            // their empty defaults.
            if (eventsResult.Data != null)
            {
                _events = eventsResult.Data.ToList();

                var productsResult = await LinenHubClient.Products.List(new ListProductRequest());

                if (productsResult.Data != null)
                {
                    _products = productsResult.Data.ToList();
                }
            }

            StateHasChanged();
        }

        #endregion
        #region Private Fields

        private List<ListEventSummaryResponse> _events = new List<ListEventSummaryResponse>();
        private List<ListDeviceResponse> _portals = new List<ListDeviceResponse>();
        private List<ListProductResponse> _products = new List<ListProductResponse>();
        private GetCustomerResponse? _customer;
        private GetPreBillingSummaryResponse? _preBillingSummary;

        #endregion
        #region Private Methods

        private async Task ShowApproveDialog()
        {
            var answer = await DialogService.ShowMessageBox("Confirm", "Are you sure you want to approve this Pre-Billing Summary?", "Yes", null, "No");

            // A dismissed dialog gives a null answer, which GetValueOrDefault treats as No.
            if (answer.GetValueOrDefault() && Id != null && _preBillingSummary != null)
            {
                try
                {
                    // The workflow call runs first; if it throws, the status patch is never sent
                    // and only the error snackbar shows.
                    await WorkflowClient.ApprovePreBillingSummary(Id);
                    
                    await LinenHubClient.PreBillingSummaries.Patch(new PatchPreBillingSummaryRequest()
                    {
                        Id = int.Parse(Id),
                        StatusCode = PreBillingSummaryStatus.Approved
                    });

                    // The local status flips to Approved only once both calls succeeded.
                    _preBillingSummary.StatusCode = PreBillingSummaryStatus.Approved;
                    SnackbarService.Add("Pre-Billing Summary Approved.", Severity.Success);
                }
                catch
                {
                    SnackbarService.Add("Failed to Approve Pre-Billing Summary.", Severity.Error);
                }

                // The parent is notified after both success and failure, unlike the void path.
                await StateChanged.InvokeAsync();

                StateHasChanged();
            }
        }

        private async Task ShowVoidDialog()
        {
            var answer = await DialogService.ShowMessageBox("Confirm", "Are you sure you want to void this Pre Billing Summary?", "Yes", null, "No");

            // Needs a Yes answer, a route id and a loaded summary, as approval does.
            if (answer.GetValueOrDefault() && Id != null && _preBillingSummary != null)
            {
                try
                {
                    await LinenHubClient.PreBillingSummaries.Patch(new PatchPreBillingSummaryRequest()
                    {
                        Id = int.Parse(Id),
                        StatusCode = PreBillingSummaryStatus.Void
                    });
                    // As with approval, the local status changes only once the patch succeeded.
                    _preBillingSummary.StatusCode = PreBillingSummaryStatus.Void;

                    // StateChanged and the re-render run only when the patch succeeds; on failure
                    // the catch shows the snackbar alone.
                    await StateChanged.InvokeAsync();

                    StateHasChanged();
                }
                catch
                {
                    SnackbarService.Add("Failed to Approve Pre-Billing Summary.", Severity.Error);
                }
            }
        }

        private Color GetBadgeColor()
        {
            if (_preBillingSummary == null)
            {
                return Color.Default;
            }

            // Any status other than Pending is shown as Success, so a voided summary gets the same
            // colour as an approved one; Pending gives Warning.
            return _preBillingSummary.StatusCode != PreBillingSummaryStatus.Pending ? Color.Success : Color.Warning;
        }

        private string GetProductDescription(string productCode)
        {
            // Takes the first product whose Sku equals the code exactly; if products were not
            // loaded or none match, it returns an empty string.
            var res = _products.FirstOrDefault(x => x.Sku == productCode);
            return res?.Description ?? "";
        }
        #endregion
    }
}
