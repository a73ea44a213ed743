/*
 * Runs the customer user detail page. On start it loads the user whose numeric id comes from the
 * route, then adds the user's customer to the breadcrumb trail. Edits go into the shared user
 * object, and SaveChanges checks the access rules locally before sending a full update. The
 * disable, enable and password dialogs get that same object. Disable, enable and save end by
 * reloading through GetData, which also leaves edit mode. Temporary codes are requested with an
 * expiry built from a chosen date plus a time of day.
 */
using Common.Contracts.CustomerUsers;
using Common.Contracts.CustomerUsers.TempCode;
using AdminSite.Features.CustomerUsers.Components;
using AdminSite.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Nextended.Core.Extensions;

namespace AdminSite.Features.CustomerUsers;

[Authorize]
[Authorize(Policy = "read:customerusers")]
[Route("/userdetail/{id}")]
public partial class Detail : LinenHubComponentBase
{
    /// <summary>
    /// Parsed with int.Parse in GetData and GenerateTempCode, so a non-numeric route value throws
    /// there.
    /// </summary>
    [Parameter] public string Id { get; set; } = "0";

    /// <summary>
    /// Starts as an empty response until GetData replaces it. A null result from a later reload
    /// keeps the previous value.
    /// </summary>
    private GetCustomerUserResponse user = new GetCustomerUserResponse();
    private bool editMode = false;
    private bool _isCustomerUser = false;
    private bool formIsValid;
    private bool _userDoesNotExist;
    private bool tempCodeSelectIsOpen;
    
    private List<BreadcrumbItem> _breadCrumbs = new List<BreadcrumbItem>()
    {
        new BreadcrumbItem("Home", "/"),
        new BreadcrumbItem("Customers", "/customers")
    };

    private DateTime? tempCodeExpiryDate = DateTime.Now.Date;
    /// <summary>
    /// The default expiry is today's date plus a time of day 30 minutes from now. At 23:45 this
    /// gives 24:15, so the sum in GenerateTempCode rolls over to 00:15 the next day.
    /// </summary>
    private TimeSpan? tempCodeExpiryTimeSpan = DateTime.Now.TimeOfDay.Add(new TimeSpan(0, 30, 0));

    // On Initialise we attempt to get the user specified in the URI.
    protected override async Task OnInitializedAsync()
    {
        await GetData();
        // Now that user is populated, we can populate the rest of the breadcrumb
        if (user.CustomerId != null && !string.IsNullOrEmpty(user.CustomerName))
        {
            // The null-forgiving operator is backed by the IsNullOrEmpty check above.
            _breadCrumbs.Add(new BreadcrumbItem(user.CustomerName!, $"/customers/{user.CustomerId}"));
        }
    }

    // We define this so we can re-call the method in the event we need to refresh the data after editing a value
    private async Task GetData()
    {
        // Reset before every load so that a reload can clear a flag set by an earlier load.
        _isCustomerUser = false;
        // First we must clear out the variables for Edit Mode incase we arrived at this page while still in edit mode
        editMode = false;
        
        var request = new GetCustomerUserRequest
        {
            Id = int.Parse(Id)
        };

        var response = await ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.CustomerUsers.Get(request));
        // A null result is treated as a missing user. The method returns early, leaving user and
        // _isCustomerUser as they were.
        if (response == null)
        {
            _userDoesNotExist = true;
            return;
        }
        user = response;

        // AccessWeb must be exactly true, so null counts as false. The discriminator must match
        // exactly and AuthId must be non-empty.
        if (user.AccessWeb == true && user.Discriminator == "CustomerUser" && !string.IsNullOrEmpty(user.AuthId))
        {
            _isCustomerUser = true;
        }
    }

    private void RefreshTime()
    {
        tempCodeExpiryDate = DateTime.Now.Date;
        tempCodeExpiryTimeSpan = DateTime.Now.TimeOfDay.Add(new TimeSpan(0, 30, 0));
    }

    private async Task GenerateTempCode() 
    {
        // If either picker has been cleared, no request is sent and nothing is shown.
        if (tempCodeExpiryDate.HasValue && tempCodeExpiryTimeSpan.HasValue)
        {
            var request = new CreateTempCodeRequest
            {
                Id = int.Parse(Id),
                ExpiryTime = tempCodeExpiryDate.Value.Add(tempCodeExpiryTimeSpan.Value),
            };
            var response = await ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.CustomerUsers.CreateTempCode(request));
            if (response != null)
            {
                var parameters = new DialogParameters();
                parameters.Add("TempCode", response.Code);
                parameters.Add("ExpiryTime", response.ExpiryTime);
                var options = new DialogOptions
                {
                    CloseButton = true,
                    MaxWidth = MaxWidth.Medium,
                    FullWidth = true,
                    BackdropClick = false
                };
                // Not awaited, so the page does not wait for the dialog to close.
                DialogService.Show<TempCodeDialog>("Temp Code", parameters, options);
            }
        }
    }
    
    public void toggleTempCodeSelectIsOpen()
    {
        // Every toggle, opening or closing, resets the pickers to now plus 30 minutes.
        RefreshTime();
        tempCodeSelectIsOpen = !tempCodeSelectIsOpen;
    }

    private async Task InvokeDisableUserModal()
    {
        var parameters = new DialogParameters();
        var options = new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Medium,
            FullWidth = true,
            BackdropClick = false
        };
        parameters.Add("User", user);
        // Awaiting Result waits for the dialog to close, whatever its outcome, before reloading so
        // the page shows the changed state.
        await DialogService.Show<DisableUserDialog>("Disable User", parameters, options).Result;
        await GetData();
    }

    private async Task InvokeEnableUserModal()
    {
        var parameters = new DialogParameters();
        var options = new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Medium,
            FullWidth = true,
            BackdropClick = false
        };
        parameters.Add("User", user);
        await DialogService.Show<EnableUserDialog>("Enable User", parameters, options).Result;
        await GetData();
    }

    public void ToggleEditMode()
    {
        editMode = !editMode;
    }

    private async Task SaveChanges()
    {
        // Returns without a message when the form reports invalid.
        if (!formIsValid)
        {
            return;
        }
        try
        {
            var request = new UpdateCustomerUserRequest
            {
                AccessCode = user.AccessCode,
                AccessLH = user.AccessLH ?? false,
                AccessWeb = user.AccessWeb ?? false,
                CustomerId = user.CustomerId,
                Enabled = user.Enabled,
                FirstName = user.FirstName,
                Id = user.Id,
                Surname = user.Surname,
                Email = user.Email,
                Mobile = user.Mobile
            };
            
            // There can't be a user with neither Access bool
            if (!(user.AccessLH ?? false) && !(user.AccessWeb ?? false))
            {
                // This throw and the two below skip the API call and land in the catch, which
                // shows the message. For example, AccessLH null with AccessWeb false counts as
                // neither and is rejected.
                throw new Exception("User is required to have either AccessLH or AccessWeb");
            }
            
            // AccessLH users need an AccessCode
            if ((user.AccessLH ?? false) && user.AccessCode.IsNullOrEmpty())
            {
                throw new Exception("AccessCode is required for LH users");
            }
            
            // AccessWeb users need an Email
            if ((user.AccessWeb ?? false) && user.Email.IsNullOrEmpty())
            {
                throw new Exception("Email is required for Web users");
            }
            
            var response = await ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.CustomerUsers.Update(request));
            if (response != null)
            {
                AddSnackbar("User updated successfully.", Severity.Success);
            }
        }
        catch (Exception e)
        {
            // Error snackbars stay visible for 10000 ms.
            AddSnackbar("User Failed to Update. Error - " + e.Message, Severity.Error, o =>
            {
                o.VisibleStateDuration = 10000;
            });
        }
        // Runs after both success and failure, so unsaved edits are discarded and edit mode ends.
        await GetData();
    }

    private async Task InvokeResetPasswordModal()
    {
        var parameters = new DialogParameters();
        var options = new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Medium,
            FullWidth = true,
            BackdropClick = false
        };
        parameters.Add("User", user);
        await DialogService.Show<ResetPasswordCustomerWebUserDialogue>("Change Password for User", parameters, options).Result;
        // No reload follows the password dialog; it only leaves edit mode.
        editMode = false;
    }
}
