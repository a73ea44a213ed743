/*
 * Confirmation dialog for deleting an admin user. Delete sends a request with the user's Id
 * through the API error wrapper, shows a success message when a result comes back, and then
 * navigates to the admin user list.
 */
using Common.Contracts.AdminUsers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Threading.Tasks;
using AdminSite.Models;

namespace AdminSite.Features.AdminUser.Components;

[Authorize]
public partial class DeleteAdminUserDialog : LinenHubComponentBase
{
    [CascadingParameter]
    public required MudDialogInstance MudDialog { get; set; }

    [Parameter, EditorRequired]
    public GetAdminUserResponse User { get; set; }

    private void Cancel() => MudDialog.Cancel();

    private async Task Delete()
    {
        // With no user there is no Id to send, so the dialog closes with an error and the API is
        // never called.
        if (User == null)
        {
            ShowError();
            return;
        }

        var result = await ExecuteTaskWithApiErrorHandlingAsync(
            LinenHubClient.AdminUsers.Delete(new DeleteAdminUserRequest() { Id = User.Id }));

        if (result != null)
            SnackbarService.Add("User deleted", Severity.Success);
        // This runs whether or not result is null, so the list page opens after a failed delete
        // too.
        Navigation.NavigateTo("/adminusers/");
    }

    private void ShowError()
    {
        MudDialog.Cancel();
        SnackbarService.Add("User failed to be deleted", Severity.Error);
    }
}
