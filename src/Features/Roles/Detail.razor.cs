/*
 * Backs a Blazor page that loads one role by its route id along with the full permission list,
 * filters permissions by search text, and saves the role's name, description and selected
 * permissions. Loading happens once in OnInitializedAsync, and a missing id or any load error
 * marks the role as not existing. SaveChanges sends the update first and then the permission
 * assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Contracts.Auth.Permissions;
using Common.Contracts.Auth.Roles;
using MudBlazor;
using AdminSite.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace AdminSite.Features.Roles;

[Route("/roles/{Id}")]
[Authorize]
[Authorize(Policy = "read:role")]
public partial class Detail : LinenHubComponentBase
{
    private List<ListPermissionsResponse> _allPermissions = new();
    private bool _editMode;
    private bool _formIsValid;
    private GetRoleResponse? _role = null;
    private IEnumerable<ListPermissionsResponse>? _selectedPermissions;
    private bool _roleDoesNotExist;

    [Parameter] public string? Id { get; set; }

    protected override async Task OnInitializedAsync()
    {
        if (Id == null)
        {
            _roleDoesNotExist = true;
        }
        else
        {
            try
            {
                _role = await LinenHubClient.Roles.Get(new GetRoleRequest { Id = Id });
                _allPermissions = await LinenHubClient.Permissions.List();
                // The selection starts as the role's current permissions, so saving without edits
                // reassigns the same set.
                _selectedPermissions = _role.Permissions;
            }
            catch
            {
                // An error from either call, not only a missing role, is shown as a role that does
                // not exist.
                _roleDoesNotExist = true;
            }
        }
    }

    private Task<IEnumerable<ListPermissionsResponse>> SearchPermissions(string value, CancellationToken cancellationToken)
    {
        // Filtering starts at four characters, and shorter or null input returns every permission:
        // "rea" lists all, while "read" keeps names containing it, ignoring case.
        if (value?.Length > 3)
        {
            return Task.FromResult(_allPermissions.Where(x => x.Name.Contains(value, StringComparison.OrdinalIgnoreCase)));
        }
        return Task.FromResult((IEnumerable<ListPermissionsResponse>)_allPermissions);
    }

    private async Task SaveChanges()
    {
        // An invalid form reports a failure and sends nothing to the server.
        if (!_formIsValid) NotifyFailure();
        else if (_role == null)
            NotifyFailure();
        else
        {
            try
            {
                await LinenHubClient.Roles.Update(new UpdateRoleRequest
                {
                    Id = _role.Id,
                    Name = _role.Name,
                    Description = _role.Description
                });
                // Permissions are sent by name, and a null selection leaves the role's assignment
                // untouched.
                if (_selectedPermissions != null)
                {
                    await LinenHubClient.Roles.AssignPermissions(new AssignPermissionsToRoleRequest
                    {
                        Id = _role.Id,
                        PermissionValues = _selectedPermissions.Select(x => x.Name).ToList()
                    });
                }
                SnackbarService.Add("Role Updated", Severity.Success);
            }
            catch
            {
                NotifyFailure();
            }
        }

        // This runs after success and after every failure, so the page always leaves edit mode.
        _editMode = false;
    }

    private void NotifyFailure()
    {
        SnackbarService.Add("Role Failed to Update", Severity.Error);
    }
}
