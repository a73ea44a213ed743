/*
 * Confirms a password reset for a customer web user and, if confirmed, asks the API to start it,
 * then shows a snackbar saying a reset email was sent. The user arrives as a parameter and the
 * dialog instance cascades from the MudBlazor dialog service. ChangePassword reports its outcome
 * to the opener through MudDialog.Close: Ok(false) when the user has no AuthId and Ok(true) once
 * the request has run. The Cancel button gives a canceled result instead.
 */
using System.Threading.Tasks;

using Common.Contracts.CustomerUsers;
using Common.Contracts.CustomerUsers.ResetPassword;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;
using Nextended.Core.Extensions;

using AdminSite.Models;

namespace AdminSite.Features.CustomerUsers.Components;

[Authorize]
public class ResetPasswordCustomerWebUserDialogue : LinenHubComponentBase
{
    private const string TitleIcon = Icons.Material.Filled.VerifiedUser;

    [CascadingParameter]
    public required MudDialogInstance MudDialog { get; set; }

    [Parameter]
    public GetCustomerUserResponse User { get; set; }

    private void Cancel() => MudDialog.Cancel();

    private async Task ChangePassword(GetCustomerUserResponse user)
    {
        // A null or empty AuthId stops the reset before any API call. The error snackbar then
        // stays visible for 10000 ms, which is 10 seconds.
        if (string.IsNullOrEmpty(user.AuthId))
        {
            SnackbarService.Add("AuthId missing from Customer Web User", Severity.Error, config =>
            {
                config.VisibleStateDuration = 10000;
            });

            MudDialog.Close(DialogResult.Ok(false));
        }
        else
        {
            // The reset request is keyed by AuthId, not by the user's Id. A non-null response from
            // the error-handling wrapper is what triggers the success message.
            var response = await ExecuteTaskWithApiErrorHandlingAsync(
                LinenHubClient.CustomerUsers.ResetPassword(new ResetPasswordRequest
                {
                    Id = user.AuthId,
                }));

            if (response != null)
            {
                SnackbarService.Add("Email sent for password reset", Severity.Success);
            }

            // Ok(true) is returned whether or not a response came back, so the opener learns only
            // that the request was attempted.
            MudDialog.Close(DialogResult.Ok(true));
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without a User the component renders nothing, so neither content branch reads properties
        // from null.
        if (User == null)
        {
            return;
        }

        RenderFragment titleContent = title =>
        {
            title.OpenComponent<MudText>(2);
            title.AddComponentParameter(3, "Typo", Typo.h6);
            RenderFragment titleText = text =>
            {
                text.OpenComponent<MudIcon>(5);
                text.AddComponentParameter(6, "Icon", TitleIcon);
                text.AddComponentParameter(7, "Class", "mr-3 mb-n1");
                text.CloseComponent();
                text.AddMarkupContent(8, "\r\n                    Reset Password\r\n                ");
            };
            title.AddAttribute(4, "ChildContent", titleText);
            title.CloseComponent();
        };

        RenderFragment dialogContent = content =>
        {
            // A null or empty FirstName switches the notice to the user's email address. The two
            // branches use separate sequence numbers, 10 to 13 and 14 to 17, so the diff treats
            // them as different frames when FirstName changes between renders. The early return
            // keeps the name branch from also rendering.
            if (User.FirstName.IsNullOrEmpty())
            {
                content.OpenComponent<MudText>(10);
                RenderFragment emailNotice = text =>
                {
                    text.AddContent(12, User.Email);
                    text.AddContent(13, " will receive an email to reset password.");
                };
                content.AddAttribute(11, "ChildContent", emailNotice);
                content.CloseComponent();
                return;
            }

            content.OpenComponent<MudText>(14);
            RenderFragment nameNotice = text =>
            {
                text.AddContent(16, User.FirstName);
                text.AddContent(17, " will receive an email to reset password.");
            };
            content.AddAttribute(15, "ChildContent", nameNotice);
            content.CloseComponent();
        };

        RenderFragment dialogActions = actions =>
        {
            actions.OpenComponent<MudButton>(19);
            actions.AddComponentParameter(20, "Variant", Variant.Filled);
            actions.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            RenderFragment cancelText = text => text.AddContent(23, "Cancel");
            actions.AddAttribute(22, "ChildContent", cancelText);
            actions.CloseComponent();
            actions.AddMarkupContent(24, "\r\n            ");
            actions.OpenComponent<MudButton>(25);
            actions.AddComponentParameter(26, "Color", Color.Error);
            actions.AddComponentParameter(27, "Variant", Variant.Filled);
            // ChangePassword returns a Task, so the callback awaits it before the component
            // re-renders.
            actions.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePassword(User)));
            RenderFragment resetText = text => text.AddContent(30, "Reset Password");
            actions.AddAttribute(29, "ChildContent", resetText);
            actions.CloseComponent();
        };

        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", titleContent);
        builder.AddAttribute(9, "DialogContent", dialogContent);
        // DialogActions takes 18 because the content fragment has used numbers up to 17. This
        // keeps every sequence number unique and in source order.
        builder.AddAttribute(18, "DialogActions", dialogActions);
        builder.CloseComponent();
    }
}
