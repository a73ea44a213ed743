/*
 * Shows a MudBlazor confirmation dialog that asks whether to disable a customer user and, if
 * confirmed, sends a patch request that sets Enabled to false. The dialog instance cascades in
 * from the MudBlazor dialog service and the user arrives as a parameter. BuildRenderTree builds
 * the title, question and two buttons by hand, and the buttons call Cancel or Disable. Both paths
 * end by cancelling the dialog instance.
 */
using Common.Contracts.CustomerUsers;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

using AdminSite.Models;

namespace AdminSite.Features.CustomerUsers.Components;

[Authorize]
public class DisableUserDialog : LinenHubComponentBase
{
    private const string TitleIcon = Icons.Material.Filled.VerifiedUser;

    [CascadingParameter]
    public required MudDialogInstance MudDialog { get; set; }

    [Parameter]
    public GetCustomerUserResponse User { get; set; }

    /// <summary>
    /// Closes the dialog with a canceled result. Disable also calls it as its last step, so the
    /// opener receives a canceled result on every path.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Sends only Id and Enabled = false, so the patch names no other field of the user. A non-null
    /// result from the error-handling wrapper shows the success snackbar, and a null result shows
    /// nothing. Because the method returns void, the button's callback treats the handler as
    /// finished at its first await.
    /// </summary>
    private async void Disable(GetCustomerUserResponse user)
    {
        var response = await ExecuteTaskWithApiErrorHandlingAsync(
            LinenHubClient.CustomerUsers.Patch(new PatchCustomerUserRequest
            {
                Id = user.Id,
                Enabled = false,
            }));

        if (response != null)
        {
            SnackbarService.Add("User successfully disabled", Severity.Success);
        }

        MudDialog.Cancel();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no User parameter nothing is rendered, not even the dialog frame, so the question
        // fragment never reads FirstName from a null user.
        if (User == null)
        {
            return;
        }

        // Sequence numbers run from 0 to 29 in source order across all nested fragments. Blazor
        // diffs frames by these numbers, so each one must stay tied to its position when the
        // markup changes.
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
                text.AddMarkupContent(8, "\r\n                    Disable User\r\n                ");
            };
            title.AddAttribute(4, "ChildContent", titleText);
            title.CloseComponent();
        };

        RenderFragment dialogContent = content =>
        {
            content.OpenComponent<MudText>(10);
            RenderFragment question = text =>
            {
                text.AddContent(12, "Are you sure you want to disable ");
                text.AddContent(13, User.FirstName);
                text.AddContent(14, " ");
                text.AddContent(15, User.Surname);
                text.AddContent(16, "?");
            };
            content.AddAttribute(11, "ChildContent", question);
            content.CloseComponent();
        };

        RenderFragment dialogActions = actions =>
        {
            actions.OpenComponent<MudButton>(18);
            actions.AddComponentParameter(19, "Variant", Variant.Filled);
            actions.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            RenderFragment cancelText = text => text.AddContent(22, "Cancel");
            actions.AddAttribute(21, "ChildContent", cancelText);
            actions.CloseComponent();
            actions.AddMarkupContent(23, "\r\n            ");
            actions.OpenComponent<MudButton>(24);
            actions.AddComponentParameter(25, "Color", Color.Error);
            actions.AddComponentParameter(26, "Variant", Variant.Filled);
            // The lambda reads User when the button is clicked, not when the tree is built.
            actions.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Disable(User)));
            RenderFragment disableText = text => text.AddContent(29, "Disable");
            actions.AddAttribute(28, "ChildContent", disableText);
            actions.CloseComponent();
        };

        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", titleContent);
        builder.AddAttribute(9, "DialogContent", dialogContent);
        builder.AddAttribute(17, "DialogActions", dialogActions);
        builder.CloseComponent();
    }
}
