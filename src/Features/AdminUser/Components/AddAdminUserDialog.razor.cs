/*
 * A dialog that builds an admin-user create request. On init it sets defaults and loads staff
 * customers through the API client, then derives a shortened company list for display. On submit
 * it copies the selected regions and role names into the request, applies the checks that each
 * access type needs, and sends the create call. A thrown exception becomes an error snackbar, and
 * a successful create closes the dialog with Ok(true). A second component extends MudSelect to
 * expose its value as a two-way bindable region selection.
 */
using AdminSite.Models;
using Common.Contracts.AdminUsers;
using Common.Contracts.Auth.Roles;
using Common.Contracts.Customers;
using Common.Contracts.Regions;
using Common.Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.IdentityModel.Tokens;
using MudBlazor;

namespace AdminSite.Features.AdminUser.Components;

[Authorize]
public partial class AddAdminUserDialog : LinenHubComponentBase
{
    [CascadingParameter] public required MudDialogInstance MudDialog { get; set; }
    [Inject] public required Common.Clients.LinenHub.ILinenHubApiClient _lhClient { get; set; }
    [Inject] public required NavigationManager _navManager { get; set; }
    [Inject] public required ISnackbar _snackbarService { get; set; }

    CreateAdminUserRequest _user = new();
    string validationErrorMessage = string.Empty;
    private int _customerId = 0;

    [Parameter, EditorRequired]
    public List<ListRolesResponse> Roles { get; set; } = new();

    [Parameter, EditorRequired]
    public List<ListRegionResponse> UserAllowedRegions { get; set; } = new();

    private IEnumerable<ListCustomersResponse> _customers = new List<ListCustomersResponse>();

    private IEnumerable<ListCustomersResponse> _staffCustomers = new List<ListCustomersResponse>();

    private IEnumerable<ListRegionResponse> _usersAllowedRegions = Array.Empty<ListRegionResponse>();

    private IEnumerable<ListRolesResponse> _allowedRoles = Array.Empty<ListRolesResponse>();

    protected override async Task OnInitializedAsync()
    {

            // A new user starts enabled and with web access, so the access check passes before
            // anything is changed.
            _user.Enabled = true;
            _customerId = 59;
            _user.CustomerId = _customerId;
            _user.AccessWeb = true;

        var customersResult = await ExecuteTaskWithApiErrorHandlingAsync(_lhClient.Customers.List(new ListCustomersRequest { IsStaff = true }, CancellationToken.None));
        if (customersResult != null)
        {
            _customers = customersResult.Data ?? new List<ListCustomersResponse>();
        }

        // Each entry keeps its Id, and Company becomes the second word when there are two or more
        // words. For example, "X Y Z" becomes "Y", a single word is kept, and null becomes "".
        _staffCustomers = _customers.Select(x => new ListCustomersResponse() { 
            Id = x.Id, 
            Company = x.Company?.Split(" ") is { Length: > 1 } companyParts ? companyParts[1] : x.Company ?? "" }).ToList();

    }

    /// <summary>
    /// A null flag counts as not granted, so this returns false only when neither AccessLH nor
    /// AccessWeb is true. The message is stored as a side effect, either set or cleared.
    /// </summary>
    private bool ValidateAccessFields()
    {

        if(_user.AccessLH != true && _user.AccessWeb != true)
        {
            validationErrorMessage = "User is required to be either either Staff or Admin Users or both";
            return false;
        }
        else
        {
            validationErrorMessage = string.Empty;
            return true;
        }
    }

    private async Task SubmitAsync()
    {

        try
        {

            // The selections are copied before any checks so the web-user checks below see the
            // current regions and roles. A null role name is sent as "".
            _user.AllowedRegionIds = _usersAllowedRegions.Select(x => x.Id).ToList();
            _user.Roles = _allowedRoles.Select(x => x.Name ?? "").ToList();

            if (_user.AccessLH != true && _user.AccessWeb != true)
            {

                throw new Exception("User is required to be either either Staff or Admin Users or both");

            }

            if (_user.AccessLH == true) {

                if(string.IsNullOrEmpty(_user.AccessCode))
                    throw new Exception("AccessCode is required for Staff users");

                // This check treats a zero _customerId as no selection.
                if (_customerId == 0)
                    throw new Exception("Region is required for Staff users");

                _user.CustomerId = _customerId;

            }


            if (_user.AccessWeb == true) {

                // A web-only user is saved with customer 59; a staff user keeps the region selected
                // above.
                if (_user.AccessLH != true)
                    _user.CustomerId = 59;

                if (string.IsNullOrEmpty(_user.Email))
                    throw new Exception("Email is required for Web users");

                if (_user.AllowedRegionIds.IsNullOrEmpty())
                    throw new Exception("AllowedRegionIds is empty for Admin user");

                if (_user.Roles.IsNullOrEmpty())
                    throw new Exception("Roles is empty for Admin user");

            }

            // A null result means the wrapper has already dealt with the failure. No exception is
            // thrown, so the dialog stays open.
            var result = await ExecuteTaskWithApiErrorHandlingAsync(_lhClient.AdminUsers.Create(_user));
            if (result is not null)
            {
                _snackbarService.Add("User Added Successfully", Severity.Success);
                // Only a created user closes the dialog; after a failure it stays open with the
                // input, next to the error.
                MudDialog.Close(DialogResult.Ok(true));

            }

        }
        catch (Exception ex)
        {
            // Check messages and other exceptions reach the user here, shown for 10000 ms.
            _snackbarService.Add("User Failed to Add. Error - " + ex.Message, Severity.Error, config => { config.VisibleStateDuration = 10000; });
        }

    }

    void Cancel() => MudDialog.Cancel();


}

[Authorize]
public partial class AllowedRegionsSelect : MudSelect<IEnumerable<ListRegionResponse>>
{

    [Parameter]
    public List<ListRegionResponse> AllRegions { get; set; } = new List<ListRegionResponse>();

    RegionComparer _regionComparer = new RegionComparer();

    [Parameter]
    public IEnumerable<ListRegionResponse> SelectedRegions
    {
        // The parameter reads and writes the select's own _value, so binding to it drives the
        // dropdown directly.
        get => _value;
        set
        {
            // Equals returns early for the same instance or for a value that compares equal. This
            // stops a bound parent's echo from re-raising the change.
            if (Equals(_value, value))
                return;

            _value = value;
            // The parent's bound field is notified with the new selection.
            SelectedRegionsChanged.InvokeAsync(value);
        }
    }

    [Parameter]
    public EventCallback<IEnumerable<ListRegionResponse>> SelectedRegionsChanged { get; set; }

}
