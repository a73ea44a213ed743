/*
 * Dialog that creates a role and then grants it the chosen permissions. On init it loads every
 * permission for the search picker. SubmitAsync creates the role, assigns the picked permissions
 * by the new role's Id, shows a snackbar, navigates to the role page and closes the dialog.
 */
using AdminSite.Models;
using Common.Contracts.Auth.Permissions;
using Common.Contracts.Auth.Roles;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace AdminSite.Features.Roles.Components;

[Authorize]
public partial class AddRoleDialog : LinenHubComponentBase
{
  [CascadingParameter]
  public required MudDialogInstance MudDialog { get; set; }

  private bool _open;

  [Parameter]
  public bool Open
  {
    get => _open;
    set
    {
      // Returning on an unchanged value stops a two-way binding that writes the same value back
      // from raising OpenChanged again.
      if (_open == value) { return; }
      _open = value;
      OpenChanged.InvokeAsync(value);
    }
  }

  [Parameter]
  public EventCallback<bool> OpenChanged { get; set; }

  private CreateRoleRequest _role = new CreateRoleRequest();



  private IEnumerable<ListPermissionsResponse>? _selectedPermissions;
  /// <summary>
  /// Stays null until OnInitializedAsync finishes, and SearchPermissions returns an empty list
  /// meanwhile.
  /// </summary>
  private IEnumerable<ListPermissionsResponse>? _allPermissions;

  protected override async Task OnInitializedAsync()
  {
    _allPermissions = await ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.Permissions.List());
  }

  private async Task SubmitAsync()
  {
    // add role
		try
		{
			var result = await LinenHubClient.Roles.Create(_role);
			// assign permissions
			if (_selectedPermissions != null)
			{
        // The Id returned by Create links the permissions, which are sent by Name, one entry per
        // selected permission.
        var assignPermissionsRequest = new AssignPermissionsToRoleRequest
        {
          Id = result.Id,
          PermissionValues = _selectedPermissions
            .Select(x => x.Name).ToList()
        };
        await LinenHubClient.Roles.AssignPermissions(assignPermissionsRequest);
			}
			SnackbarService
                    .Add("Role Added Successfully", Severity.Success);
			await NavigateTo($"roles/{result.Id}");
		}
		catch (Exception)
		{
			// Any exception from Create, AssignPermissions or navigation lands here, so the role
			// may already exist when this error shows.
			SnackbarService.Add("Role Failed to Add", Severity.Error);
			_open = false;
		}
    // Runs after both the success and the failure path, so the dialog always closes with an Ok
    // result.
    MudDialog.Close(DialogResult.Ok(true));
  }

  private Task<IEnumerable<ListPermissionsResponse>> SearchPermissions(string value, CancellationToken cancellationToken)
  {
    // Searches of three characters or fewer return every permission unfiltered, e.g. "rol" lists
    // all of them while "role" filters by name. Opening the empty field searches with null.
    return _allPermissions is not null
            ? Task.FromResult((value?.Length ?? 0) <= 3 ? _allPermissions : _allPermissions.Where(x => x.Name.Contains(value, StringComparison.OrdinalIgnoreCase)))
            : Task.FromResult(Enumerable.Empty<ListPermissionsResponse>());
  }

  private void Cancel()
  {
    MudDialog.Cancel();
  }

}
