/*
 * Routed page under the read:role policy that loads the roles once on initialization and opens the
 * add-role dialog when asked.
 */
using AdminSite.Models;
using Common.Contracts.Auth.Roles;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;


namespace AdminSite.Features.Roles;

[Authorize]
[Authorize(Policy = "read:role")]
[Route("/roles")]
public partial class List : LinenHubComponentBase
{
  private List<ListRolesResponse>? _roles;
  protected override async Task OnInitializedAsync()
  {
    _roles = await LoadRoles();    
  }

  private async Task<List<ListRolesResponse>?> LoadRoles()
  {
    // Sends a default ListRolesRequest and turns the result into a list for the page.
    return (await LinenHubClient.Roles.List(new ListRolesRequest())).ToList();
  }

  private void InvokeAddDialog()
  {
    var parameters = new DialogParameters();
    // With BackdropClick off, clicking outside does not dismiss the dialog, so the close button is
    // shown instead.
    var options = new DialogOptions
    {
      CloseButton = true,
      MaxWidth = MaxWidth.Medium,
      FullWidth = true,
      BackdropClick = false,
      BackgroundClass = "blur-background",
    };

    // The call is not awaited; on success the dialog itself navigates to the new role's page.
    DialogService.Show<Components.AddRoleDialog>("Add Role", parameters, options);
  }


}
