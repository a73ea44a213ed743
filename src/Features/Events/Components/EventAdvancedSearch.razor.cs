/*
 * Holds the advanced event-search filters (customers, date range, event types and enabled flag)
 * and copies each change into the bound ListEventSummaryRequest. After updating the request, each
 * handler raises RequestChanged so the parent receives it. Each handler first updates its local
 * selection state, then writes the matching request fields, then invokes the callback. Empty
 * customer or event-type selections are written as null rather than as empty lists.
 */
using Common.Contracts.BillingRegions;
using Common.Contracts.Customers;
using Common.Contracts.Events;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using AdminSite.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AdminSite.Features.Events.Components
{
    [Authorize]
    public partial class EventAdvancedSearch : LinenHubComponentBase
    {
        private IEnumerable<ListCustomersResponse> _selectedCustomers = new List<ListCustomersResponse>();

        private bool _advancedSearchExpanded;

        private List<int>? _selectedCustomersIds;

        private DateRange _dateRange = new DateRange();

        private IEnumerable<Common.Core.Models.EventType> _selectedEventTypes = new List<Common.Core.Models.EventType>();

        private MudDateRangePicker _picker;

        private CancellationTokenSource _cts = new CancellationTokenSource();

        private List<string> _tags = [];


        [EditorRequired]
        [Parameter]
        public ListEventSummaryRequest Request { get; set; }

        [EditorRequired]
        [Parameter]
        public List<ListBillingRegionResponse> BillingRegions { get; set; }

        [EditorRequired]
        [Parameter]
        public EventCallback<ListEventSummaryRequest> RequestChanged { get; set; }

        /// <summary>
        /// Resets the picker's range and clears both request dates, so the request stops filtering
        /// by date.
        /// </summary>
        private async Task ClearDate()
        {
            _dateRange = new DateRange();

            // Every handler creates a request when the parent bound none, so the field writes
            // below never hit a null request.
            Request ??= new ListEventSummaryRequest();

            Request.StartDate = null;
            Request.EndDate = null;

            await RequestChanged.InvokeAsync(Request);
        }

        private async Task<IEnumerable<ListCustomersResponse>> SearchCustomers(string value, CancellationToken token)
        {
            // Looks up only enabled customers in the current region. A null Data becomes an empty
            // list, so the autocomplete always receives a sequence.
            return (await LinenHubClient.Customers.List(new ListCustomersRequest { SearchString = value, RegionId = GetCurrentRegionIdOrDefault(), Enabled = true }, _cts.Token)).Data?.ToList() ?? new List<ListCustomersResponse>();
        }

        private async Task CustomersChanged(IEnumerable<ListCustomersResponse> value)
        {
            _selectedCustomers = value.ToList();
            // For example, selecting customers with Ids 4 and 9 gives [4, 9], while clearing the
            // selection gives null.
            _selectedCustomersIds = _selectedCustomers.ToList().Count == 0 ? null : _selectedCustomers.Select(x => x.Id).ToList();

            Request ??= new ListEventSummaryRequest();

            Request.CustomerIds = _selectedCustomersIds;

            await RequestChanged.InvokeAsync(Request);
        }

        private async Task DateChanged(DateRange value)
        {
            _dateRange = value;

            Request ??= new ListEventSummaryRequest();

            // Either end of the range may be null, and it is copied to the request as is.
            Request.StartDate = _dateRange.Start;
            Request.EndDate = _dateRange.End;

            await RequestChanged.InvokeAsync(Request);
        }

        private async Task EventTypeChanged(IEnumerable<Common.Core.Models.EventType> value)
        {
            _selectedEventTypes = value.ToList();

            Request ??= new ListEventSummaryRequest();

            // Event types are sent as their integer enum values, and an empty selection gives
            // null.
            Request.EventTypes = _selectedEventTypes.ToList().Count == 0 ? null : _selectedEventTypes.Select(x => (int)x).ToList();

            await RequestChanged.InvokeAsync(Request);
        }

        private async Task EnabledChanged(bool?  value)
        {
            Request ??= new ListEventSummaryRequest();

            // A null value is stored unchanged, so all three states of the bool? reach the
            // request.
            Request.Enabled = value;

            await RequestChanged.InvokeAsync(Request);
        }
    }
}
