/*
 * Shows and edits one customer, the one chosen by the route Id. On initialization CheckParameter
 * loads the customer first, and only if that succeeds does GetData load tags, enabled event
 * summaries, users and billing regions, each of which reads the loaded customer's Id or RegionId.
 * SaveChanges builds an update request from the loaded customer, the edited tags and the chosen
 * billing region. Closing the add-user dialog reloads every list through GetData.
 */
using AdminSite.Features.Customers.Components;
using AdminSite.Models;
using Common.Contracts.Customers;
using Common.Contracts.Events;
using Common.Contracts.CustomerUsers;
using Common.Contracts.BillingRegions;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using AdminSite.Components;
using Microsoft.AspNetCore.Authorization;

namespace AdminSite.Features.Customers;

[Authorize]
public partial class Detail : LinenHubComponentBase
{
    private const string DetailsIcon = Icons.Material.Filled.KeyboardArrowRight;

    /// <summary>
    /// Replaced with a new request built from the current page state on every SaveChanges call.
    /// </summary>
    private UpdateCustomerRequest updateCustomerRequest = new();
    private GetCustomerResponse? customer;
    private bool editMode = false;
    private bool _customerExists = true;
    /// <summary>
    /// Tags are kept as a list: the customer's Tag string is split on commas when loaded and joined
    /// with commas when saved.
    /// </summary>
    private List<string> tags = new();
    private char delimiter = ' ';
    private List<ListCustomerUserResponse> allUsers = new();
    private List<ListEventSummaryResponse> events = [];
    private List<ListCustomerUserResponse> filteredUsers = new();
    private bool showDisabled = false;
    private bool formIsValid;
    private List<ListBillingRegionResponse> billingRegions = new();
    /// <summary>
    /// Starts null and is set only when UpdateBillingRegions finds a region matching the customer's
    /// BillingRegionId; while it is null, SaveChanges refuses to save.
    /// </summary>
    private ListBillingRegionResponse? customerBillingRegion;
    private List<BreadcrumbItem> _breadCrumbs = new()
    {
        new BreadcrumbItem("Home", "/", false),
        new BreadcrumbItem("Customers", "/customers", false)
   
    };

    [Parameter]
    public string Id { get; set; } = "0";

    protected bool IncludeDisabled
    {
        get => showDisabled; set
        {
            showDisabled = value;
            // When disabled users are shown, filteredUsers points at the same list as allUsers.
            // Otherwise only enabled users are kept, minus those with web access whose
            // Discriminator is "AdminUser".
            filteredUsers = showDisabled ? allUsers : allUsers.Where(user => user.Enabled && (!user.AccessWeb.GetValueOrDefault() || user.Discriminator != "AdminUser")).ToList();
        }
    }


    protected override async Task OnInitializedAsync()
    {
        // GetData depends on the customer loaded here, so a failed lookup leaves _customerExists
        // false and loads nothing else.
        _customerExists = await CheckParameter(Id);

        if (_customerExists)
        {
            await GetData();
        }
    }
    private async Task GetData()
    {
        if (customer?.Tag != null)
        {
            // Empty entries are dropped, so "a,,b" gives ["a","b"]. When Tag is null, tags keeps
            // its current contents.
            tags = customer.Tag.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        // The three loads run one after another, each awaiting its own request.
        await UpdateEventSummaries();
        await UpdateCustomerUsers();
        await UpdateBillingRegions();

        StateHasChanged();
    }

    private async Task UpdateEventSummaries()
    {
        var eventsResponseData = (await LinenHubClient.Events.ListSummaries(new ListEventSummaryRequest() { CustomerId = customer?.Id, Enabled = true })).Data;
        // A null Data leaves the previously loaded events in place.
        if (eventsResponseData == null) return;
        events = eventsResponseData.ToList();
    }

    private async Task UpdateCustomerUsers()
    {
        // Only page 1 with a page size of 100 is requested, so at most 100 users are loaded.
        var customerUsersResponseData = (await LinenHubClient.CustomerUsers.List(new ListCustomerUsersRequest()
        {
            CustomerId = customer?.Id,
            PageSize = 100,
            PageNumber = 1,
        })).Data;

        if (customerUsersResponseData != null)
            allUsers = customerUsersResponseData.ToList();

        // The reloaded users are filtered as the include-disabled switch still shows.
        IncludeDisabled = showDisabled;
    }

    private async Task UpdateBillingRegions()
    {
        // Only regions whose parent is the customer's RegionId are listed.
        var billRegionResponseData = (await LinenHubClient.BillingRegions.List(new ListBillingRegionRequest() { ParentRegionId = customer?.RegionId })).Data;
        if (billRegionResponseData == null)
        {
            return;
        }

        billingRegions = billRegionResponseData.ToList();
        // When no region matches, customerBillingRegion keeps its previous value.
        var billingRegion = billingRegions.FirstOrDefault(x => customer != null && x.Id == customer?.BillingRegionId);
        if (billingRegion != null)
        {
            customerBillingRegion = billingRegion;
        }
    }

    private async Task SaveChanges()
    {
        // Both guards below report a failure through ShowSaveFailed, which also leaves edit mode.
        if (!formIsValid)
        {
            ShowSaveFailed();
            return;
        }

        if (customerBillingRegion == null || customer == null)
        {
            ShowSaveFailed();
            return;
        }

        updateCustomerRequest = new UpdateCustomerRequest()
        {
            Id = customer.Id,
            Company = customer.Company,
            Email = customer.Email,
            Enabled = customer.Enabled,
            Tag = string.Join(',', tags),
            BillingRegionId = customerBillingRegion.Id,
            RegionId = customer.RegionId,
            Customercode = customer.CustomerCode,
            OnHold = customer.OnHold,
            IsStaff = customer.IsStaff,
        };

        try
        {
            await LinenHubClient.Customers.Update(updateCustomerRequest);
            SnackbarService.Add("Changes saved", Severity.Success);
        }
        catch (Exception e)
        {
            SnackbarService.Add($"Failed to save changes - {e.Message}", Severity.Error);
        }
        finally
        {
            // In finally, so edit mode ends whether the update succeeded or threw.
            editMode = false;
        }
    }

    private async Task InvokeAddCustomerUserModal()
    {
        var parameters = new DialogParameters { { "CustomerId", customer?.Id } };

        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraExtraLarge, FullWidth = true, BackdropClick = false, BackgroundClass = "blur-background" };

        var dialog = DialogService.Show<AddCustomerUserDialog>("Add User", parameters, options);

        // Waits until the dialog closes, whatever its result, before reloading the page data.
        await dialog.Result;

        await GetData();
    }

    private async Task<bool> CheckParameter(string id)
    {
        try
        {
            // int.Parse throws on a non-numeric Id such as "abc"; that exception and any thrown by
            // Get are caught below, so the method returns false. A null response without an
            // exception still returns true.
            customer = await LinenHubClient.Customers.Get(new GetCustomerRequest() { Id = int.Parse(id) });
            if (customer?.Company != null)
            {
                // The company name is added as a third, disabled breadcrumb after Home and
                // Customers.
                _breadCrumbs.Add(new BreadcrumbItem(customer.Company, null, true));
            }

        }
        catch
        {
            return false;
        }

        return true;
    }

    void ShowSaveFailed()
    {
        SnackbarService.Add($"Failed to save changes", Severity.Error);
        // Leaves edit mode even though nothing was sent.
        editMode = false;
    }
}
