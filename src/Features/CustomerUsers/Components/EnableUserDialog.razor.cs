/*
 * Shows a MudBlazor confirmation dialog that asks whether to re-enable a customer user and, if
 * confirmed, patches that user with Enabled set to true. The user comes in as a parameter and the
 * dialog instance cascades from the MudBlazor dialog service. BuildRenderTree writes the title,
 * the question with the user's full name, and Cancel and Enable buttons. Both buttons finish by
 * cancelling the dialog instance.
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
public class EnableUserDialog : LinenHubComponentBase
{
    private const string TitleIcon = Icons.Material.Filled.VerifiedUser;

    [CascadingParameter]
    public required MudDialogInstance MudDialog { get; set; }

    [Parameter]
    public GetCustomerUserResponse User { get; set; }

    /// <summary>
    /// Ends the dialog with a canceled result. Enable ends the same way, so the opener cannot tell
    /// a confirmed enable apart from a dismissal.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// The request carries only the user's Id and Enabled = true. The success snackbar appears only
    /// when the error-handling wrapper returns a non-null response, and the dialog is cancelled
    /// whether or not that happens.
    /// </summary>
    private async void Enable(GetCustomerUserResponse user)
    {
        var response = await ExecuteTaskWithApiErrorHandlingAsync(
            LinenHubClient.CustomerUsers.Patch(new PatchCustomerUserRequest
            {
                Id = user.Id,
                Enabled = true,
            }));

        if (response != null)
        {
            SnackbarService.Add("User successfully enabled", Severity.Success);
        }

        MudDialog.Cancel();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A missing User renders an empty component rather than a dialog, so the question fragment
        // never runs against null.
        if (User == null)
        {
            return;
        }

        // Every frame in the tree, nested fragments included, has a fixed sequence number from 0
        // to 29 in source order. Blazor's diff matches frames on these numbers, so they must not
        // be reused or reordered.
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
                text.AddMarkupContent(8, "\r\n                    Enable User\r\n                ");
            };
            title.AddAttribute(4, "ChildContent", titleText);
            title.CloseComponent();
        };

        RenderFragment dialogContent = content =>
        {
            content.OpenComponent<MudText>(10);
            RenderFragment question = text =>
            {
                text.AddContent(12, "Are you sure you want to enable ");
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
            actions.AddComponentParameter(25, "Color", Color.Success);
            actions.AddComponentParameter(26, "Variant", Variant.Filled);
            // User is read at click time through the component, not copied when the tree is built.
            actions.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Enable(User)));
            RenderFragment enableText = text => text.AddContent(29, "Enable");
            actions.AddAttribute(28, "ChildContent", enableText);
            actions.CloseComponent();
        };

        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", titleContent);
        builder.AddAttribute(9, "DialogContent", dialogContent);
        builder.AddAttribute(17, "DialogActions", dialogActions);
        builder.CloseComponent();
    }
}
