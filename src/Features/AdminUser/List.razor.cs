/*
 * Code-behind for a page that lists staff users in a MudBlazor data grid that pages on the server.
 * Filter changes, the search box, the Enter key and region changes all call ReloadServerData,
 * which calls ServerReload. ServerReload waits for Ready, fills the shared _request from the grid
 * state and page fields, and calls the list API with the current cancellation token. The add
 * button fetches roles and then opens a dialog.
 */
using Common.Core.Models;
using Common.Contracts.Auth.Roles;
using MudBlazor;
using System.Threading;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using AdminSite.Features.AdminUser.Components;
using AdminSite.Models;

namespace AdminSite.Features.AdminUser
{
    [Authorize]
    [Authorize(Policy = "read:customers")]
    [Route("/adminusers")]
    public partial class List : LinenHubComponentBase
    {
        private List<Common.Contracts.AdminUsers.ListAdminUserResponse> _users = [];
        private int rowsPerPage = 10;
        private string _searchString = "";
        private List<ListRolesResponse> _roles = [];

        /// <summary>
        /// Each list call takes this token, and Search swaps it for a new one, so an older list
        /// call still running gets cancelled.
        /// </summary>
        private CancellationTokenSource _cts = new();

        private Common.Contracts.AdminUsers.ListAdminUserRequest _request = new()
        {
            Enabled = true,
            AccessLH = null, 
            AccessWeb = null
        };

        private List<BreadcrumbItem> _breadCrumbs =
        [
            new("Home", href: "/"),
            new("RenneDex Users", href: null, disabled: true)
        ];

        private MudDataGrid<Common.Contracts.AdminUsers.ListAdminUserResponse> _dataGrid = new();

        protected override async Task OnRegionReadyOrChangedAsync(bool firstLoad)
        {
            // A reload runs here only after a region change that follows the first load.
            if (_dataGrid is not null && !firstLoad)
            {
                await _dataGrid.ReloadServerData();
            }
        }

        private async Task RequestChanged(Common.Contracts.AdminUsers.ListAdminUserRequest value)
        {
            // The whole request is replaced, but ServerReload overwrites paging, region, search
            // and discriminator, so only the other fields of value take effect, such as Enabled
            // and the access flags.
            _request = value;
            if (_dataGrid is not null)
            {
                await _dataGrid.ReloadServerData();
            }
        }

        private async Task Search()
        {
            // The old source is cancelled before it is replaced. Swapping it without cancelling
            // would let a stale list call finish.
            await _cts.CancelAsync();
            _cts = new CancellationTokenSource();
            if (_dataGrid is not null)
            {
                await _dataGrid.ReloadServerData();
            }
        }

        private async Task KeyDownHandler(KeyboardEventArgs args)
        {
            if (args.Key == "Enter")
            {
                await Search();
            }
        }
        
        private async Task<GridData<Common.Contracts.AdminUsers.ListAdminUserResponse>> ServerReload(GridState<Common.Contracts.AdminUsers.ListAdminUserResponse> state)
        {
            try
            {
                // Polls every 100 ms with no timeout, so the reload waits as long as Ready stays
                // false.
                while (!Ready)
                {
                    await Task.Delay(100);
                }

                _request.PageSize = state.PageSize;
                // The grid counts pages from 0 and the API from 1. For example, grid page 2 with
                // size 10 is sent as PageNumber 3.
                _request.PageNumber = state.Page + 1;

                _request.IsStaff = true;
                _request.RegionId = GetCurrentRegionIdOrDefault();
                _request.SearchString = _searchString;
                // Cleared on every reload so an "AdminUser" value from an earlier call does not
                // stay after AccessWeb is switched off.
                _request.Discriminator = null; 

                // Exclude the Dev account
                if (GetEnvironment() != "Development")
                {
                    _request.ExcludeId = 1;
                }

                // Search only for Web Admin Users
                if (_request.AccessWeb == true)
                {
                    _request.Discriminator = "AdminUser"; 
                }

                // The list call is awaited through ExecuteTaskWithApiErrorHandlingAsync. This code
                // handles a null result, a null Data and an ApiException the same way, by
                // returning an empty grid.
                var data = await this.ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.AdminUsers.List(_request, _cts.Token));

                if (data is null)
                {
                    return new GridData<Common.Contracts.AdminUsers.ListAdminUserResponse>() { TotalItems = 0, Items = new List<Common.Contracts.AdminUsers.ListAdminUserResponse>() };
                }
                if (data.Data is not null)
                {
                    return new GridData<Common.Contracts.AdminUsers.ListAdminUserResponse>()
                    {
                        TotalItems = data.TotalCount,
                        Items = data.Data
                    };
                }
            }
            catch (Refit.ApiException)
            {
            }

            // Reached when Data is null or when an ApiException is caught and swallowed. The grid
            // then shows no rows and a total of 0.
            return new GridData<Common.Contracts.AdminUsers.ListAdminUserResponse>()
            {
                TotalItems = 0,
                Items = new List<Common.Contracts.AdminUsers.ListAdminUserResponse>()
            };
        }

        private async Task InvokeAddDialog()
        {

            // Get a list of roles to display in a dropdown
            var parameters = new DialogParameters();
            // Roles are fetched each time the dialog opens. If the result is null, the previous
            // _roles are kept, which is an empty list if no fetch has worked yet.
            var rolesResult = await this.ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.Roles.List(new ListRolesRequest()));
            if (rolesResult is not null)
            {
                _roles = rolesResult;
            }

            parameters.Add("Roles", _roles);
            parameters.Add("UserAllowedRegions", AllowedRegions);

            var options = new DialogOptions
            {                
                CloseButton = true,
                MaxWidth = MaxWidth.Small,
                FullWidth = true,
                BackdropClick = false,
                BackgroundClass = "blur-background"
            };
            // Show the user the add user dialog
            _ = DialogService.Show<AddAdminUserDialog>("Add User", parameters, options);
        }
    }
}
