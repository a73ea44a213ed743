/*
 * Dialog that asks the server to reset an admin user's password. ChangePassword sends the user's
 * AuthId through the API error wrapper and closes the dialog with Ok(true) when a result returns,
 * or Ok(false) when it does not.
 */
using AdminSite.Models;
using Common.Contracts.AdminUsers;
using Common.Contracts.AdminUsers.ChangePassword;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace AdminSite.Features.AdminUser.Components;

[Authorize]
public partial class ResetPasswordAdminUserDialog : LinenHubComponentBase
{
    [CascadingParameter] public required MudDialogInstance MudDialog { get; set; }

    [Parameter, EditorRequired] public required GetAdminUserResponse User { get; set; }

    private void Cancel() => MudDialog.Cancel();

    private async Task ChangePassword()
    {
        var result = await ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.AdminUsers.ResetPassword(
            new ResetAdminUserPasswordRequest { Id = User.AuthId ?? "" }));
        if (result != null)
        {
            SnackbarService.Add("Email sent for Password Reset", Severity.Success);
            MudDialog.Close(DialogResult.Ok(true));
        }
        else
        {
            // Failure still closes with Ok rather than Cancel, so callers must read the boolean
            // data to tell the outcomes apart.
            MudDialog.Close(DialogResult.Ok(false));
        }
    }
}
