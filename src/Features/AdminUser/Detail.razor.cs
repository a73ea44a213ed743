/*
 * Shows one admin user's record and lets a permitted viewer edit and save it, open delete or
 * change-password dialogs, or create a temporary code. Loading starts in
 * OnRegionReadyOrChangedAsync, which calls GetData. GetData fetches the user and the full role
 * list, then copies the user's regions, roles and notifications into page fields. The hand-built
 * render tree binds the user fields straight to _user and the permission selects to those page
 * fields. SaveChanges builds an update request from both, checks the access rules, sends it and
 * calls GetData again on success. _editMode unlocks the user fields, _isAdminUser locks the email
 * field, and _isStaffUser shows the temp code button; GetData sets all three.
 */
using Common.Contracts.AdminUsers;
using Common.Contracts.Notifications;
using Common.Contracts.Regions;
using Common.Contracts.Auth.Roles;
using Common.Contracts.Auth.Permissions;
using AdminSite.Features.AdminUser.Components;
using Common.Contracts.CustomerUsers.TempCode;
using AdminSite.Features.CustomerUsers.Components;
using Common.Contracts.Customers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.IdentityModel.Tokens;
using MudBlazor;
using AdminSite.Models;
using AdminSite.Components;

namespace AdminSite.Features.AdminUser
{
    /// <summary>
    /// The page needs an authenticated user who also passes the read:customers policy; the {Id}
    /// route segment arrives as a string and is parsed with int.Parse wherever it is used.
    /// </summary>
    [Authorize]
    [Authorize(Policy = "read:customers")]
    [Route("/adminuser/{Id}")]

    public class Detail : LinenHubComponentBase
    {
        /// <summary>
        /// Starts false, so every field loads read-only; EditActions turns it on through
        /// EditModeChanged, and GetData and the two dialog handlers turn it off.
        /// </summary>
        private bool _editMode = false;
        /// <summary>
        /// True only for a web-enabled user of discriminator "AdminUser" with an AuthId (see
        /// GetData); it locks the email field and is passed to EditActions.
        /// </summary>
        private bool _isAdminUser = false;
        /// <summary>
        /// Mirrors AccessLH as last loaded, not the live switch, so the temp code button follows
        /// the saved state until the next GetData.
        /// </summary>
        private bool _isStaffUser = false;

        /// <summary>
        /// Once set, BuildRenderTree renders only the "User not found" alert; nothing in this class
        /// sets it back to false.
        /// </summary>
        private bool _userDoesNotExist = false;
        [Parameter]
        public string Id { get; set; } = "0";
        /// <summary>
        /// Null until GetData returns, which BuildRenderTree shows as a spinner; render helpers
        /// below it use _user! because they only run once it is set.
        /// </summary>
        private GetAdminUserResponse? _user;
        /// <summary>
        /// Working copy of the user's regions, filled in GetData, replaced by the regions select,
        /// and read by SaveChanges.
        /// </summary>
        private IEnumerable<ListRegionResponse> _allowedRegions = new List<ListRegionResponse>();
        /// <summary>
        /// Working copy of the user's roles. GetData fills it with a deferred query, the roles
        /// select replaces it, and SaveChanges reads it.
        /// </summary>
        private IEnumerable<ListRolesResponse> _userRoles = new List<ListRolesResponse>();

        /// <summary>
        /// Full role list from the server; it supplies the roles select's choices and is the source
        /// GetData filters to the user's roles.
        /// </summary>
        private List<ListRolesResponse> _allRoles = new List<ListRolesResponse>();

        /// <summary>
        /// GetData loads this list from the user. SaveChanges sends exactly what is held here as
        /// NotificationIds.
        /// </summary>
        private IEnumerable<ListNotificationResponse> _selectedNotifications = new List<ListNotificationResponse>();

        /// <summary>
        /// Starts with two fixed crumbs; OnRegionReadyOrChangedAsync appends the customer crumb on
        /// first load, so later calls never add it twice.
        /// </summary>
        private List<BreadcrumbItem> _breadCrumbs = new()
        {
            new BreadcrumbItem("Home", href: "/", false),
            new BreadcrumbItem("RenneDex Users", href: "/adminusers", false)
        };




        /// <summary>
        /// A null Id goes straight to the not-found state. Any exception from GetData is also shown
        /// as "User not found", including the FormatException int.Parse throws for a route such as
        /// /adminuser/abc.
        /// </summary>
        protected override async Task OnRegionReadyOrChangedAsync(bool firstLoad)
        {
            if (Id == null)
            {
              _userDoesNotExist = true;
              return;
            }
                try
                {
                    await GetData();
                    // The customer crumb is added only on the first load, when the user is linked to
                    // a customer and that customer has a name.
                    if (firstLoad && _user?.CustomerId != null && !string.IsNullOrEmpty(_user.CustomerName))
                    {
                      _breadCrumbs.Add(new BreadcrumbItem(_user.CustomerName, $"/customers/{_user.CustomerId}", false));
                    }
                }
                catch
                {
                  _userDoesNotExist = true;
                }
            
        }

        private async Task GetData()
        {
          // Clearing the flags and edit mode first means a reload after a save starts from the
          // server's state: the fields lock again, and a user whose access changed does not keep
          // the old flags.
          _isAdminUser = false;
          _isStaffUser = false;
          _editMode = false;
          _user = await ExecuteTaskWithApiErrorHandlingAsync(
              LinenHubClient.AdminUsers.Get(new GetAdminUserRequest() { Id = int.Parse(Id) }));
      
          // A null result from the request is treated as a missing user, and no role list is
          // fetched for it.
          if (_user is null)
          {
            _userDoesNotExist = true;
            return;
          }
          _allRoles = await LinenHubClient.Roles.List(new ListRolesRequest());
          // The user's region ids are strings and are compared with each region's Id turned into a
          // string, so region Id 7 matches "7". An id absent from the page's AllowedRegions is
          // dropped here, and SaveChanges then sends the list without it.
          _allowedRegions = AllowedRegions.Where(r => _user.AllowedRegionIds.Contains(r.Id.ToString())).ToList();
          // Roles are matched by name. There is no ToList, so the query runs each time it is
          // enumerated, by the roles select and by SaveChanges, against _user.Roles as it is at
          // that moment. A role with a null Name only matches an empty entry in _user.Roles.
          _userRoles = _allRoles.Where(r => _user.Roles != null && _user.Roles.Contains(r.Name ?? ""));
          _selectedNotifications = _user.Notifications;

          // All three conditions must hold: web access true (null counts as false), discriminator
          // exactly "AdminUser", and a non-empty AuthId. A web user with no AuthId stays editable
          // by email.
          if ((_user.AccessWeb ?? false) && _user.Discriminator == "AdminUser" && !string.IsNullOrEmpty(_user.AuthId))
          {
            _isAdminUser = true;
          }
          // A null AccessLH counts as not staff.
          _isStaffUser = _user.AccessLH ?? false;
        }
        private bool tempCodeSelectIsOpen = false;
        /// <summary>
        /// Bound to the "Generate Temp Code" button. Every toggle, opening or closing, resets both
        /// pickers to now plus 30 minutes, so earlier picks are discarded.
        /// </summary>
        public void toggleTempCodeSelectIsOpen()
        {
            RefreshTime();
            tempCodeSelectIsOpen = !tempCodeSelectIsOpen;
        }

        /// <summary>
        /// The date and time are stored apart and added together again in GenerateTempCode. At
        /// 14:45 the date is today at midnight and the span is 15:15. At 23:50 the span becomes
        /// 1.00:20, a full day plus 20 minutes, so the combined expiry lands at 00:20 the next day.
        /// </summary>
        private void RefreshTime()
        {
            tempCodeExpiryDate = DateTime.Now.Date;
            tempCodeExpiryTimeSpan = DateTime.Now.TimeOfDay.Add(TimeSpan.FromMinutes(30));
        }

        /// <summary>
        /// These initial values are taken when the component is created; RefreshTime replaces them
        /// whenever the popover is toggled.
        /// </summary>
        private DateTime? tempCodeExpiryDate = DateTime.Now.Date;
        private TimeSpan? tempCodeExpiryTimeSpan = DateTime.Now.TimeOfDay.Add(TimeSpan.FromMinutes(30));

        /// <summary>
        /// Written by the IsValidChanged callback of both forms (General and Permissions tabs), so
        /// both forms update the same flag. SaveChanges refuses to send while it is false.
        /// </summary>
        private bool formIsValid = false;

        /// <summary>
        /// The rules below are checked after the request is built. A failure throws and shows a
        /// snackbar; the page stays in edit mode with the edits.
        /// </summary>
        private async Task SaveChanges()
        {
            // With no user or an invalid form, edit mode is left and nothing is sent. The edited
            // values stay in _user and the page fields until GetData runs again.
            if (_user is null || !formIsValid)
            {
                _editMode = false;
                return;
            }

            try
            {
                // Names and access code come from _user, which the fields edit directly. Regions,
                // roles and notifications come from the page-held lists, with null role names sent
                // as empty strings.
                var request = new UpdateAdminUserRequest
                {
                    AccessCode = _user.AccessCode,
                    Enabled = _user.Enabled,
                    FirstName = _user.FirstName,
                    Id = _user.Id,
                    Surname = _user.Surname,
                    Email = _user.Email,
                    Mobile = _user.Mobile,
                    AllowedRegionIds = _allowedRegions.Select(x => x.Id).ToList(),
                    Roles = _userRoles.Select(x => x.Name ?? "").ToList(),
                    NotificationIds = _selectedNotifications.Select(x => x.Id).ToList()
                };
                // A null access flag is sent as false, matching how the checks below read it.
                request.AccessLH = _user.AccessLH ?? false;
                request.AccessWeb = _user.AccessWeb ?? false;

                // At least one access type is required. For example, with AccessLH false and
                // AccessWeb null, the first exception fires before any request is sent.
                if(!(_user.AccessLH ?? false)){
                    if(!(_user.AccessWeb ?? false)){
                        throw new Exception("User is required to have either AccessLH or AccessWeb");
                    }
                }
                // A staff user needs an access code. This matches the Access Code field, which
                // appears and is marked required only while AccessLH is on.
                if((_user.AccessLH ?? false) && string.IsNullOrEmpty(_user.AccessCode))
                {
                    throw new Exception("AccessCode is required for LH users");
                }
                // A web user needs an email, at least one region and at least one role. The region
                // and role checks read the built request, so they see the lists held on the page,
                // not the user's loaded values.
                if(_user.AccessWeb ?? false){
                    if(string.IsNullOrEmpty(_user.Email))
                    {
                        throw new Exception("Email is required for Admin users");
                    }
                    // IsNullOrEmpty on these lists is the collection extension from the
                    // Microsoft.IdentityModel.Tokens using.
                    if(request.AllowedRegionIds.IsNullOrEmpty())
                    {
                        throw new Exception("AllowedRegionIds is empty for Admin user");
                    }
                    if(request.Roles.IsNullOrEmpty())
                    {
                        throw new Exception("Roles is empty for Admin user");
                    }
                }

                // A null result gives no success message, no reload and no exception, so the page
                // stays in edit mode with its edits.
                var result = await ExecuteTaskWithApiErrorHandlingAsync(
                    LinenHubClient.AdminUsers.Update(request)
                );

                if (result != null)
                {
                    SnackbarService.Add("User updated successfully", Severity.Success);
                    // Only a saved user is reloaded from the server, which leaves edit mode; after
                    // a failure the unsaved edits stay to be put right.
                    await GetData();

                }
            }
            catch (Exception ex)
            {
                // The exception text goes into the snackbar, which stays visible for 10000 ms,
                // that is 10 seconds.
                SnackbarService.Add("User Failed to Update. Error - " + ex.Message, Severity.Error, options =>
                {
                    options.VisibleStateDuration = 10000;
                });
            }
        }

        /// <summary>
        /// Passes the live _user object to the dialog and awaits Result, which completes when the
        /// dialog closes. Edit mode is then left without a reload, so the page keeps showing the
        /// values it had before.
        /// </summary>
        private async Task InvokeChangePasswordModal()
        {
            var parameters = new DialogParameters();
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true, BackdropClick = false };

            parameters.Add("User", _user);
            await DialogService.Show<ResetPasswordAdminUserDialog>("Change Password User", parameters, options).Result;

            _editMode = false;
        }

        /// <summary>
        /// Works the same way as GenerateTempCode's popover button flow: if either picker has been
        /// cleared, nothing happens and no message is shown.
        /// </summary>
        private async Task GenerateTempCode()
        {
            if (!tempCodeExpiryDate.HasValue || !tempCodeExpiryTimeSpan.HasValue)
                return;

            // The expiry is the picked date (midnight) plus the picked time span. For example, a
            // chosen date plus 15:15 gives 15:15 on that date. The request goes through the
            // CustomerUsers client, with the Id parsed from the route again.
            var response = await ExecuteTaskWithApiErrorHandlingAsync(
              LinenHubClient.CustomerUsers.CreateTempCode(new CreateTempCodeRequest() { Id = int.Parse(Id), ExpiryTime = tempCodeExpiryDate.Value.Add(tempCodeExpiryTimeSpan.Value) }));

            // The dialog shows the code and expiry the server returned, which may differ from what
            // was asked for.
            if (response != null)
            {
                var parameters = new DialogParameters();
                parameters.Add("TempCode", response.Code);
                parameters.Add("ExpiryTime", response.ExpiryTime);
                var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true, BackdropClick = false };

                await DialogService.Show<TempCodeDialog>("Temp Code", parameters, options).Result;
            }
        }

        /// <summary>
        /// Same flow as the change-password dialog: _user is passed in, the result is awaited, and
        /// edit mode is left without reloading, so a deleted user stays on screen.
        /// </summary>
        private async Task InvokeDeleteUserModal()
        {
            var parameters = new DialogParameters();
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true, BackdropClick = false };

            parameters.Add("User", _user);
            await DialogService.Show<DeleteAdminUserDialog>("Delete User", parameters, options).Result;

            _editMode = false;
        }

        /// <summary>
        /// Each search sends the typed text to the server. The token lets the autocomplete cancel a
        /// search the user has moved past. A response with null Data yields an empty list instead
        /// of null.
        /// </summary>
        private async Task<IEnumerable<ListNotificationResponse>> SearchNotifications(string value, CancellationToken token)
        {
          return (await LinenHubClient.Notifications.List(new() { SearchString = value }, token)).Data?.ToList() ?? new();
        }

        /// <summary>
        /// Renders exactly one of three states: the not-found alert, a spinner while _user is null,
        /// or the breadcrumbs, title and tabs.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_userDoesNotExist)
            {
                // Sequence numbers are fixed literals so Blazor's diff can match frames between
                // renders. Keep each one constant for its code position when editing.
                builder.OpenComponent<MudAlert>(0);
                builder.AddComponentParameter(1, "Severity", Severity.Error);
                builder.AddComponentParameter(2, "Variant", Variant.Filled);
                builder.AddComponentParameter(3, "Elevation", 25);
                builder.AddComponentParameter(4, "Class", "mt-6");
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.OpenComponent<MudText>(6);
                    alert.AddComponentParameter(7, "Typo", Typo.h5);
                    alert.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, "User not found")));
                    alert.CloseComponent();
                }));
                builder.CloseComponent();
                return;
            }

            // GetData has not finished yet; returning here keeps the helpers below from reading a
            // null _user.
            if (_user is null)
            {
                builder.OpenComponent<MudProgressCircular>(10);
                builder.AddComponentParameter(11, "Color", Color.Default);
                builder.AddComponentParameter(12, "Indeterminate", true);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudBreadcrumbs>(13);
            builder.AddComponentParameter(14, "Class", UiConstants.BreadCrumbStyle);
            builder.AddComponentParameter(15, "Items", _breadCrumbs);
            builder.CloseComponent();

            // A null Enabled counts as enabled, so only an explicit false gives the red
            // "(DISABLED)" title.
            if (_user.Enabled ?? true)
            {
                builder.OpenComponent<MudText>(16);
                builder.AddComponentParameter(17, "Typo", Typo.h5);
                builder.AddComponentParameter(18, "Color", Color.Primary);
                builder.AddComponentParameter(19, "Class", "mb-4");
                builder.AddAttribute(20, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(21, _user.FirstName != null || _user.Surname != null ? _user.FirstName + " " + _user.Surname : "...Loading")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudText>(22);
                builder.AddComponentParameter(23, "Typo", Typo.h5);
                builder.AddComponentParameter(24, "Color", Color.Error);
                builder.AddComponentParameter(25, "Class", "mb-4");
                builder.AddAttribute(26, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(27, _user.FirstName);
                    text.AddContent(28, " ");
                    text.AddContent(29, _user.Surname);
                    text.AddContent(30, " (DISABLED)");
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudTabs>(31);
            builder.AddComponentParameter(32, "Elevation", 25);
            builder.AddComponentParameter(33, "Color", Color.Transparent);
            builder.AddComponentParameter(34, "Rounded", true);
            builder.AddComponentParameter(35, "PanelClass", "mt-6");
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(37);
                tabs.AddComponentParameter(38, "Text", "General");
                tabs.AddAttribute(39, "ChildContent", (RenderFragment)RenderGeneralTab);
                tabs.CloseComponent();

                // Checked on every render against the live switch value. Turning Admin Web User on
                // or off in edit mode shows or hides the Permissions tab before saving.
                if (_user.AccessWeb ?? false)
                {
                    tabs.OpenComponent<MudTabPanel>(40);
                    tabs.AddComponentParameter(41, "Text", "Permissions");
                    tabs.AddAttribute(42, "ChildContent", (RenderFragment)RenderPermissionsTab);
                    tabs.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// A single full-width card holding the user form, with the action buttons rendered only
        /// for viewers who pass the write:adminusers policy.
        /// </summary>
        private void RenderGeneralTab(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(3);
                item.AddComponentParameter(4, "Elevation", 25);
                item.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardHeader>(6);
                    card.AddAttribute(7, "CardHeaderContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<MudText>(8);
                        header.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, "User Details")));
                        header.CloseComponent();
                    }));
                    card.CloseComponent();

                    card.OpenComponent<MudCardContent>(11);
                    card.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudForm>(13);
                        // Two-way binding: the form reports validity through IsValidChanged into
                        // formIsValid, which SaveChanges and EditActions both read.
                        content.AddComponentParameter(14, "IsValid", formIsValid);
                        content.AddComponentParameter(15, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => formIsValid = value));
                        content.AddAttribute(16, "ChildContent", (RenderFragment)(form =>
                        {
                            form.OpenComponent<MudGrid>(17);
                            form.AddAttribute(18, "ChildContent", (RenderFragment)RenderUserFields);
                            form.CloseComponent();
                        }));
                        content.CloseComponent();
                    }));
                    card.CloseComponent();

                    // The authentication state passed to the fragment is not used; only passing
                    // the policy matters, and when it fails the action buttons are not rendered.
                    card.OpenComponent<AuthorizeView>(19);
                    card.AddComponentParameter(20, "Policy", "write:adminusers");
                    card.AddAttribute(21, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderUserActions));
                    card.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderUserFields(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "md", 6);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<string>>(4);
                item.AddComponentParameter(5, "Required", true);
                item.AddComponentParameter(6, "RequiredError", "First name is required!");
                // Every user field here is read-only unless _editMode is true.
                item.AddComponentParameter(7, "Disabled", !_editMode);
                item.AddComponentParameter(8, "Label", "First Name");
                item.AddComponentParameter(9, "Variant", Variant.Outlined);
                item.AddComponentParameter(10, "Value", _user!.FirstName);
                item.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _user!.FirstName = value));
                item.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(12);
            builder.AddComponentParameter(13, "xs", 12);
            builder.AddComponentParameter(14, "md", 6);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<string>>(16);
                item.AddComponentParameter(17, "Required", true);
                item.AddComponentParameter(18, "RequiredError", "Surname is required!");
                item.AddComponentParameter(19, "Disabled", !_editMode);
                item.AddComponentParameter(20, "Label", "Surname");
                item.AddComponentParameter(21, "Variant", Variant.Outlined);
                item.AddComponentParameter(22, "Value", _user!.Surname);
                item.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _user!.Surname = value));
                item.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(24);
            builder.AddComponentParameter(25, "xs", 12);
            builder.AddComponentParameter(26, "md", 6);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<string>>(28);
                item.AddComponentParameter(29, "Disabled", !_editMode);
                item.AddComponentParameter(30, "Label", "Phone Number");
                item.AddComponentParameter(31, "Variant", Variant.Outlined);
                // Immediate updates the value on each keystroke, so the ValidateMobile function
                // checks the number as it is typed rather than when the field loses focus.
                item.AddComponentParameter(32, "Immediate", true);
                item.AddComponentParameter(33, "Validation", new Func<string, string>(Common.Contracts.AdminUsers.Validator.ValidateMobile));
                item.AddComponentParameter(34, "Value", _user!.Mobile);
                item.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _user!.Mobile = value));
                item.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(36);
            builder.AddComponentParameter(37, "xs", 12);
            builder.AddComponentParameter(38, "md", 2);
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(item =>
            {
                // Both switches write straight into _user, so the conditional fields below, the
                // Permissions tab and SaveChanges's rules respond before anything is saved.
                item.OpenComponent<MudSwitch<bool?>>(40);
                item.AddComponentParameter(41, "Disabled", !_editMode);
                item.AddComponentParameter(42, "Label", "Staff user");
                item.AddComponentParameter(43, "Color", Color.Warning);
                item.AddComponentParameter(44, "Value", _user!.AccessLH);
                item.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => _user!.AccessLH = value));
                item.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(46);
            builder.AddComponentParameter(47, "xs", 12);
            builder.AddComponentParameter(48, "md", 2);
            builder.AddAttribute(49, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudSwitch<bool?>>(50);
                item.AddComponentParameter(51, "Disabled", !_editMode);
                item.AddComponentParameter(52, "Label", "Admin Web User");
                item.AddComponentParameter(53, "Color", Color.Warning);
                item.AddComponentParameter(54, "Value", _user!.AccessWeb);
                item.AddComponentParameter(55, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => _user!.AccessWeb = value));
                item.CloseComponent();
            }));
            builder.CloseComponent();

            // The Access Code field exists only while AccessLH is true, so its Required value is
            // always true when it is shown.
            if (_user!.AccessLH ?? false)
            {
                builder.OpenComponent<MudItem>(56);
                builder.AddComponentParameter(57, "xs", 12);
                builder.AddComponentParameter(58, "md", 6);
                builder.AddAttribute(59, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(60);
                    item.AddComponentParameter(61, "Required", _user!.AccessLH ?? false);
                    item.AddComponentParameter(62, "RequiredError", "Access Code is required!");
                    item.AddComponentParameter(63, "Disabled", !_editMode);
                    item.AddComponentParameter(64, "Label", "Access Code");
                    item.AddComponentParameter(65, "Variant", Variant.Outlined);
                    item.AddComponentParameter(66, "Value", _user!.AccessCode);
                    item.AddComponentParameter(67, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _user!.AccessCode = value));
                    item.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // The Email field exists only while AccessWeb is true, so it is required whenever it
            // is shown.
            if (_user!.AccessWeb ?? false)
            {
                builder.OpenComponent<MudItem>(68);
                builder.AddComponentParameter(69, "xs", 12);
                builder.AddComponentParameter(70, "md", 6);
                builder.AddAttribute(71, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(72);
                    item.AddComponentParameter(73, "Required", _user!.AccessWeb ?? false);
                    item.AddComponentParameter(74, "RequiredError", "Email is required!");
                    // Locked outside edit mode like the other fields. For a linked web admin the
                    // email stays locked even in edit mode.
                    item.AddComponentParameter(75, "Disabled", !_editMode || _isAdminUser);
                    item.AddComponentParameter(76, "Label", "Email");
                    item.AddComponentParameter(77, "Variant", Variant.Outlined);
                    item.AddComponentParameter(78, "Value", _user!.Email);
                    item.AddComponentParameter(79, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _user!.Email = value));
                    item.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // Selection is held in _selectedNotifications, and choices come from the server
            // through SearchNotifications.
            builder.OpenComponent<MudItem>(80);
            builder.AddComponentParameter(81, "xs", 12);
            builder.AddComponentParameter(82, "md", 6);
            builder.AddAttribute(83, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MultiSelectAutoComplete<ListNotificationResponse>>(84);
                // A null notification name shows as an empty string. Items are told apart by Id
                // through GetIdFunc.
                item.AddComponentParameter(85, "ToStringFunc", new Func<ListNotificationResponse, string>(x => x.Name ?? string.Empty));
                item.AddComponentParameter(86, "GetIdFunc", new Func<ListNotificationResponse, object>(x => x.Id));
                item.AddComponentParameter(87, "Disabled", !_editMode);
                item.AddComponentParameter(88, "Label", "Enabled Notifications");
                item.AddComponentParameter(89, "SearchFuncWithCancel", new Func<string, CancellationToken, Task<IEnumerable<ListNotificationResponse>>>(SearchNotifications));
                item.AddComponentParameter(90, "Values", _selectedNotifications);
                item.AddComponentParameter(91, "ValuesChanged", EventCallback.Factory.Create<IEnumerable<ListNotificationResponse>>(this, value => _selectedNotifications = value));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the temp code button, which appears only outside edit mode and only for users
        /// loaded as staff, followed by the shared edit, save, delete and password controls.
        /// </summary>
        private void RenderUserActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCardActions>(0);
            builder.AddComponentParameter(1, "Class", "d-flex justify-end");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(actions =>
            {
                if (!_editMode && _isStaffUser)
                {
                    actions.OpenComponent<MudButton>(3);
                    actions.AddComponentParameter(4, "Variant", Variant.Filled);
                    actions.AddComponentParameter(5, "Color", Color.Secondary);
                    actions.AddComponentParameter(6, "Class", "pa-2 mx-2");
                    actions.AddComponentParameter(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggleTempCodeSelectIsOpen));
                    actions.AddAttribute(8, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddContent(9, "Generate Temp Code");
                        // The popover is a child of the button and opens or closes with
                        // tempCodeSelectIsOpen, which the button's click toggles.
                        button.OpenComponent<MudPopover>(10);
                        button.AddComponentParameter(11, "Open", tempCodeSelectIsOpen);
                        button.AddComponentParameter(12, "AnchorOrigin", Origin.BottomLeft);
                        button.AddComponentParameter(13, "TransformOrigin", Origin.TopRight);
                        button.AddAttribute(14, "ChildContent", (RenderFragment)RenderTempCodeCard);
                        button.CloseComponent();
                    }));
                    actions.CloseComponent();
                }

                // EditActions gets the save, delete and password handlers, plus two-way edit mode
                // and the form validity, so it can turn edit mode on and gate saving.
                actions.OpenComponent<EditActions>(15);
                actions.AddComponentParameter(16, "IsAdminUser", _isAdminUser);
                actions.AddComponentParameter(17, "OnSave", EventCallback.Factory.Create(this, SaveChanges));
                actions.AddComponentParameter(18, "OnDelete", EventCallback.Factory.Create(this, InvokeDeleteUserModal));
                actions.AddComponentParameter(19, "OnChangePassword", EventCallback.Factory.Create(this, InvokeChangePasswordModal));
                actions.AddComponentParameter(20, "IsFormValid", formIsValid);
                actions.AddComponentParameter(21, "EditMode", _editMode);
                actions.AddComponentParameter(22, "EditModeChanged", EventCallback.Factory.Create<bool>(this, value => _editMode = value));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The expiry pickers and the Generate button. The pickers write straight into the two
        /// expiry fields that GenerateTempCode combines.
        /// </summary>
        private void RenderTempCodeCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(2);
                card.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudGrid>(4);
                    content.AddComponentParameter(5, "Spacing", 2);
                    content.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
                    {
                        grid.OpenComponent<MudItem>(7);
                        grid.AddComponentParameter(8, "xs", 12);
                        grid.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudDatePicker>(10);
                            // Only dates before today are disabled. The time picker has no limit,
                            // so an earlier time on today's date is not blocked here.
                            item.AddComponentParameter(11, "IsDateDisabledFunc", new Func<DateTime, bool>(dt => dt.Date < DateTime.Now.Date));
                            item.AddComponentParameter(12, "DateFormat", "dd/MM/yyyy");
                            item.AddComponentParameter(13, "Label", "Expiry Date");
                            item.AddComponentParameter(14, "Date", tempCodeExpiryDate);
                            item.AddComponentParameter(15, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => tempCodeExpiryDate = value));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(16);
                        grid.AddComponentParameter(17, "xs", 12);
                        grid.AddAttribute(18, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudTimePicker>(19);
                            item.AddComponentParameter(20, "Label", "Expiry Time");
                            // AmPm shows the time in 12-hour form; the stored TimeSpan is still
                            // 24-hour.
                            item.AddComponentParameter(21, "AmPm", true);
                            item.AddComponentParameter(22, "Time", tempCodeExpiryTimeSpan);
                            item.AddComponentParameter(23, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => tempCodeExpiryTimeSpan = value));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }));
                    content.CloseComponent();
                }));
                card.CloseComponent();

                card.OpenComponent<MudCardActions>(24);
                card.AddAttribute(25, "ChildContent", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<MudButton>(26);
                    actions.AddComponentParameter(27, "Variant", Variant.Filled);
                    actions.AddComponentParameter(28, "Color", Color.Primary);
                    actions.AddComponentParameter(29, "Class", "pa-2 mx-2");
                    // Generate sends the request but does not close the popover; only toggling
                    // does that.
                    actions.AddComponentParameter(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateTempCode));
                    actions.AddAttribute(31, "ChildContent", (RenderFragment)(button => button.AddContent(32, "Generate")));
                    actions.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Rendered only for web users. It edits regions and roles through the same _editMode and
        /// formIsValid as the General tab.
        /// </summary>
        private void RenderPermissionsTab(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(3);
                item.AddComponentParameter(4, "Elevation", 25);
                item.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardHeader>(6);
                    card.AddAttribute(7, "CardHeaderContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<MudText>(8);
                        header.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, "User Permissions")));
                        header.CloseComponent();
                    }));
                    card.CloseComponent();

                    card.OpenComponent<MudCardContent>(11);
                    card.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudForm>(13);
                        // This form writes the same formIsValid as the General tab's form.
                        content.AddComponentParameter(14, "IsValid", formIsValid);
                        content.AddComponentParameter(15, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => formIsValid = value));
                        content.AddAttribute(16, "ChildContent", (RenderFragment)(form =>
                        {
                            form.OpenComponent<MudGrid>(17);
                            form.AddAttribute(18, "ChildContent", (RenderFragment)(grid =>
                            {
                                grid.OpenComponent<MudItem>(19);
                                grid.AddComponentParameter(20, "xs", 12);
                                grid.AddComponentParameter(21, "md", 6);
                                grid.AddAttribute(22, "ChildContent", (RenderFragment)(regions =>
                                {
                                    regions.OpenComponent<AllowedRegionsSelect>(23);
                                    regions.AddComponentParameter(24, "Disabled", !_editMode);
                                    // Choices are limited to the page's AllowedRegions. A new
                                    // selection replaces _allowedRegions, which SaveChanges sends.
                                    regions.AddComponentParameter(25, "AllRegions", AllowedRegions);
                                    regions.AddComponentParameter(26, "SelectedRegions", _allowedRegions);
                                    regions.AddComponentParameter(27, "SelectedRegionsChanged", EventCallback.Factory.Create<IEnumerable<ListRegionResponse>>(this, value => _allowedRegions = value));
                                    regions.CloseComponent();
                                }));
                                grid.CloseComponent();

                                grid.OpenComponent<MudItem>(28);
                                grid.AddComponentParameter(29, "xs", 12);
                                grid.AddComponentParameter(30, "md", 6);
                                grid.AddAttribute(31, "ChildContent", (RenderFragment)(roles =>
                                {
                                    roles.OpenComponent<AllowedRolesSelect>(32);
                                    roles.AddComponentParameter(33, "Disabled", !_editMode);
                                    roles.AddComponentParameter(34, "AllRoles", _allRoles);
                                    roles.AddComponentParameter(35, "SelectedRoles", _userRoles);
                                    // A selection replaces the deferred query from GetData with
                                    // the select's own collection.
                                    roles.AddComponentParameter(36, "SelectedRolesChanged", EventCallback.Factory.Create<IEnumerable<ListRolesResponse>>(this, value => _userRoles = value));
                                    roles.CloseComponent();
                                }));
                                grid.CloseComponent();
                            }));
                            form.CloseComponent();
                        }));
                        content.CloseComponent();
                    }));
                    card.CloseComponent();

                    card.OpenComponent<MudCardActions>(37);
                    card.AddComponentParameter(38, "Class", "d-flex justify-end");
                    card.AddAttribute(39, "ChildContent", (RenderFragment)(actions =>
                    {
                        // This copy of EditActions gets only save and edit mode, without delete,
                        // password or the IsAdminUser flag.
                        actions.OpenComponent<EditActions>(40);
                        actions.AddComponentParameter(41, "OnSave", EventCallback.Factory.Create(this, SaveChanges));
                        actions.AddComponentParameter(42, "IsFormValid", formIsValid);
                        actions.AddComponentParameter(43, "EditMode", _editMode);
                        actions.AddComponentParameter(44, "EditModeChanged", EventCallback.Factory.Create<bool>(this, value => _editMode = value));
                        actions.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
