/*
 * Keeps the filters of a pre-billing summary search and sends each change to the parent through a
 * two-way bound request. Each change handler creates the request if the parent passed null, writes
 * only its own filter fields and then raises RequestChanged. Customer options come from a search
 * run through the API client.
 */
using Common.Clients.LinenHub;
using Common.Contracts.Customers;
using Common.Contracts.PreBillingSummaries;
using Common.Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace AdminSite.Features.PreBillingSummaries.Components;

[Authorize]
public partial class PBSAdvancedSearch
{
    /// <summary>
    /// Current picker selections, kept so the pickers can show them again on re-render.
    /// </summary>
    private IEnumerable<ListCustomersResponse> _selectedCustomers = new List<ListCustomersResponse>();
    private IEnumerable<PreBillingSummaryStatus> _selectedStatuses = new List<PreBillingSummaryStatus>();
    private DateRange _dateRange = new();

    [EditorRequired, Parameter] public ListPreBillingSummariesRequest Request { get; set; }
    [EditorRequired, Parameter] public EventCallback<ListPreBillingSummariesRequest> RequestChanged { get; set; }

    [Inject] public required ILinenHubApiClient Client { get; set; }

    private MudDateRangePicker _picker;
    private bool _advancedSearchExpanded;
    private CancellationTokenSource _cts = new();
    private string _searchString = string.Empty;
    private List<int> _selectedCustomersIds;




    /// <summary>
    /// Returns an empty list when the response has no data, so the picker shows no options instead
    /// of failing.
    /// </summary>
    private async Task<IEnumerable<ListCustomersResponse>> SearchCustomers(string value, CancellationToken token)
    {
        var request = new ListCustomersRequest
        {
            SearchString = value
        };


        var result = await Client.Customers.List(request, _cts.Token);

        return result.Data?.ToList() ?? new List<ListCustomersResponse>();
    }

    private async Task CustomersChanged(IEnumerable<ListCustomersResponse> value)
    {
        _selectedCustomers = value.ToList();
         // An empty selection is stored as null rather than an empty list; removing the last
         // customer sets CustomerIds to null.
         _selectedCustomersIds = _selectedCustomers.ToList().Count == 0 ? null : _selectedCustomers.Select(x => x.Id).ToList();


        if (Request is null)  Request = new ListPreBillingSummariesRequest();

        Request.CustomerIds = _selectedCustomersIds;
        await RequestChanged.InvokeAsync(Request);

    }

    private async Task IsEmptyChanged(bool value)
    {
        if (Request is null)  Request = new ListPreBillingSummariesRequest();

        Request.IsEmpty = value;

        await RequestChanged.InvokeAsync(Request);
    }

    private async Task StatusesChanged(IEnumerable<PreBillingSummaryStatus> value)
    {

        _selectedStatuses = value.ToList();


        if (Request is null) Request = new ListPreBillingSummariesRequest();

        // As with customers, no selected statuses becomes null rather than an empty list.
        Request.StatusCodes = _selectedStatuses.ToList().Count == 0 ? null : _selectedStatuses.ToList();


        await RequestChanged.InvokeAsync(Request);

    }

    private async Task DateChanged(DateRange value)
    {
        _dateRange = value;

        if (Request is null) Request = new ListPreBillingSummariesRequest();

        // Raises RequestChanged only when a bound really changed, so choosing the same range again
        // sends no notice.
        if (Request.FilterStartDate != _dateRange.Start || Request.FilterEndDate != _dateRange.End)
        {
            Request.FilterStartDate = _dateRange.Start; 
            Request.FilterEndDate = _dateRange.End; 

            await RequestChanged.InvokeAsync(Request);
        }
    }

    private async Task ClearDate()
    {
        // Resets the picker's display as well as the stored range and request bounds, so both show
        // no date filter.
        _picker?.ClearAsync();
        _dateRange =new DateRange();
        if (Request is null) Request = new ListPreBillingSummariesRequest();

        Request.FilterStartDate =null; 
        Request.FilterEndDate =null; 

        await RequestChanged.InvokeAsync(Request);
    }
  
}
