/*
 * Records stock adjustments with negative quantities for one customer at a chosen date and time.
 * Route parameters seed the customer and the timestamp, and every change of customer, date or time
 * clears the pending rows and reloads the page's data. That reload either flags an approved
 * pre-billing summary for the day or lists enabled events near it. Saving validates the rows and
 * creates an adjustment event attributed to the signed-in admin user, then reloads.
 */
using AdminSite.DataServices.Interfaces;
using AdminSite.Features.Adjustments.Components;
using AdminSite.Features.Reports.Models;
using AdminSite.Models;
using Common.Contracts.AdminUsers;
using Common.Contracts.Customers;
using Common.Contracts.Events;
using Common.Contracts.PreBillingSummaries;
using Common.Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace AdminSite.Features.Adjustments;

[Authorize(Policy = "read:customers")]
[Route("/adjustments/{CustomerId:int}/{Date}")]
[Route("/adjustments")]
public partial class Detail : LinenHubComponentBase
{
    /// <summary>
    /// Pending rows to save; each row's Index is kept equal to its position in the list.
    /// </summary>
    private List<AdjustmentStat> _adjustmentStats { set; get; } = [];
    private ListCustomersResponse? _selectedCustomer;
    private DateTime? _date;
    private TimeSpan? _time;
    private readonly Dictionary<int, TagInfo> _eventTypeToName = Constants.EventTypeToName;
    private bool _isPrebillingSummaryApproved;
    private List<ListEventSummaryResponse>? _events;
    /// <summary>
    /// Combined timestamp, null whenever no time is chosen, even if a date is.
    /// </summary>
    private DateTime? DateTime => _time == null ? null : _date?.Add((TimeSpan)_time);

    [Parameter]
    public int? CustomerId { get; set; }

    [Parameter]
    public string? Date { get; set; }

    [Inject]
    public required IUserService UserService { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        // The route seeds the customer, date and time; the reloads after a pick or a save keep
        // what the user chose.
        SetDates();
        await UpdateSelectedCustomer();
        await GetData();
    }

    private async Task GetData()
    {
        // Pending rows are dropped on every reload, so picking another customer, date or time
        // discards unsaved rows.
        _adjustmentStats = [];

        if (_selectedCustomer != null)
        {
            await UpdateEvents();
        }
        else
        {
            _events = [];
        }
    }

    private async Task UpdateEvents()
    {
        // Both bounds are the chosen date, so this asks whether an approved pre-billing summary
        // covers that day.
        var preBillingSummary = await LinenHubClient.PreBillingSummaries.List(new ListPreBillingSummariesRequest
        {
            CustomerId = _selectedCustomer.Id,
            CheckForThisStartDate = _date,
            CheckForThisEndDate = _date,
            StatusCode = PreBillingSummaryStatus.Approved
        });

        if (preBillingSummary.Data is not null && preBillingSummary.Data.Any())
        {
            // With an approved summary the event list is emptied rather than loaded.
            _isPrebillingSummaryApproved = true;
            _events = [];
        }
        else
        {
            // Loads enabled events from seven days before to seven days after the chosen date,
            // capped at the first 100.
            var result = await LinenHubClient.Events.ListSummaries(new ListEventSummaryRequest
            {
                CustomerId = _selectedCustomer.Id,
                StartDate = _date?.AddDays(-7),
                EndDate = _date?.AddDays(7),
                Enabled = true,
                PageSize = 100,
                PageNumber = 1
            });

            if (result.Data is null)
                return;
            _events = result.Data.ToList();
            _isPrebillingSummaryApproved = false;
        }
    }

    private async Task UpdateSelectedCustomer()
    {
        // Without a route id the current selection is kept, so a reload after a pick leaves the
        // chosen customer in place.
        if (CustomerId != null)
        {
            var customers = await LinenHubClient.Customers.List(new ListCustomersRequest {Id = CustomerId});
            if (customers.Data != null)
            {
                // An id that matches no customer yields an empty response object rather than null.
                _selectedCustomer = customers.Data.FirstOrDefault() ?? new ListCustomersResponse();
            }
        }
    }

    private void SetDates()
    {
        if (Date != null)
        {
            _date = System.DateTime.Parse(Date).Date;
            // The route date carries both parts: its day seeds the date picker and its time of day
            // seeds the time picker.
            _time = System.DateTime.Parse(Date).TimeOfDay;
        }
    }

    private async Task OnSelectedCustomerChanged(ListCustomersResponse customer)
    {
        _selectedCustomer = customer;
        await GetData();
    }

    private async Task OnDateChanged(DateTime? dateTime)
    {
        _date = dateTime;
        await GetData();
    }

    private async Task OnTimeChanged(TimeSpan? time)
    {
        _time = time;
        await GetData();
    }

    private void OnAddProductStat()
    {
        // The new row's Index is the current count, which is its position once appended.
        var index = _adjustmentStats.Count;
        _adjustmentStats.Add(new AdjustmentStat
        {
            Index = index,
            Product = null,
            Quantity = 0
        });
    }

    private void RemoveProductStat(int index)
    {
        _adjustmentStats.RemoveAt(index);
        // Renumbers the rows after a removal, e.g. removing Index 1 from rows 0, 1, 2 leaves rows
        // 0 and 1.
        foreach (var (value, statIndex) in _adjustmentStats.Select((value, statIndex) => ( value, statIndex )))
        {
            value.Index = statIndex;
        }
    }

    private async Task SaveAdjustment()
    {
        try
        {
            // With no time chosen DateTime is null and this comparison is false, so the missing
            // time is reported by the later check instead.
            if (DateTime > System.DateTime.Now)
            {
                AddSnackbar("Selected date cannot be in the future.", Severity.Error);
                return;
            }
            
            if (_adjustmentStats.Count == 0)
            {
                AddSnackbar("No items selected. Please add at least one item.", Severity.Error);
                return;
            }

            // Only strictly negative quantities pass; a zero quantity is rejected too.
            if (_adjustmentStats.Any(stat => stat.Quantity >= 0)) 
            {
                AddSnackbar("Item quantities must be less than zero.", Severity.Error);
                return;
            }

            if (_adjustmentStats.Any(stat => stat.Product == null))
            {
                AddSnackbar("No product selected. Please select a product for each item.", Severity.Error);
                return;
            }
            
            //createAdjustment
            if (_selectedCustomer != null && _date != null && _time != null) 
            {
                // The adjustment is attributed to the signed-in user, found by the email they
                // signed in with.
                var email = await UserService.GetEmailAsync();
                // The search string may match several users, so the exact email match is picked
                // below; no match throws and lands in the catch.
                var users = await LinenHubClient.AdminUsers.List(new ListAdminUserRequest { SearchString = email });
                await LinenHubClient.Adjustments.Create(new()
                {
                    TimeStamp = _date.Value.Add((TimeSpan)_time),
                    RegionId = _selectedCustomer.RegionId,
                    CustomerId = _selectedCustomer.Id,
                    UserId = users.Data!.First(user => user.Email == email).Id,
                    TypeCode = EventType.Adjustment,
                    ProductStats = _adjustmentStats.ToDictionary(x => x.Product?.Statindex ?? 0, x => x.Quantity),
                });
                AddSnackbar("Adjustment created successfully", Severity.Success);
                await GetData();
            }
            else
            {
                AddSnackbar("Please select a customer, date and time.", Severity.Error);
            }
        }
        catch (Exception)
        {
            // Any failure during validation or the create calls ends here with one generic
            // message.
            AddSnackbar("Failed to Create Adjustment.", Severity.Error);
        }
    }

    private async Task<IEnumerable<ListCustomersResponse>?> LookupCustomer(string value, CancellationToken cancellationToken)
    {
        // The cancellation token is not passed on, so the request runs to completion even after
        // the picker cancels it.
        var customers = await LinenHubClient.Customers.List(new ListCustomersRequest { SearchString = value });

        return customers.Data;
    }

    private async Task<IEnumerable<Common.Contracts.Products.ListProductResponse>?>
        LookupProduct(string value, CancellationToken cancellationToken)
    {
        var products = await LinenHubClient.Products.List(new()
        {
            SearchString = value
        });
        return products.Data;
    }
}
