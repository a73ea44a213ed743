/*
 * Shows a temporary code and its expiry date and time as read-only text in a MudBlazor dialog that
 * has a single Cancel button. The opener supplies both values as parameters. The component derives
 * directly from ComponentBase and makes no API calls. Cancel dismisses the dialog instance that
 * cascades in from the MudBlazor dialog service.
 */
using System;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

namespace AdminSite.Features.CustomerUsers.Components;

[Authorize]
public class TempCodeDialog : ComponentBase
{
    private const string TitleIcon = Icons.Material.Filled.VerifiedUser;

    [CascadingParameter]
    public required MudDialogInstance MudDialog { get; set; }

    [Parameter]
    public string TempCode { get; set; } = string.Empty;

    [Parameter]
    public DateTime ExpiryTime { get; set; }

    private void Cancel() => MudDialog.Cancel();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An empty code still renders the whole dialog, with nothing after "Temp Code: ".
        if (TempCode == null)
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
                text.AddMarkupContent(8, "\r\n                    Temp Code\r\n                ");
            };
            title.AddAttribute(4, "ChildContent", titleText);
            title.CloseComponent();
        };

        RenderFragment dialogContent = content =>
        {
            content.OpenComponent<MudText>(10);
            RenderFragment codeText = text =>
            {
                text.AddContent(12, "Temp Code: ");
                text.AddContent(13, TempCode);
            };
            content.AddAttribute(11, "ChildContent", codeText);
            content.CloseComponent();
            content.AddMarkupContent(14, "\r\n            ");
            content.OpenComponent<MudText>(15);
            RenderFragment dateText = text =>
            {
                text.AddContent(17, "Expiry Date: ");
                // "D" is the current culture's long date pattern, so this line shows only the date
                // part of ExpiryTime, and its wording changes with culture.
                text.AddContent(18, ExpiryTime.ToString("D"));
            };
            content.AddAttribute(16, "ChildContent", dateText);
            content.CloseComponent();
            content.AddMarkupContent(19, "\r\n            ");
            content.OpenComponent<MudText>(20);
            RenderFragment timeText = text =>
            {
                text.AddContent(22, "Expiry Time: ");
                // "h:mm:ss tt" is a 12-hour clock with an AM/PM designator and no leading zero on
                // the hour. For example, 14:05:09 renders as 2:05:09 PM under en-US.
                text.AddContent(23, ExpiryTime.ToString("h:mm:ss tt"));
            };
            content.AddAttribute(21, "ChildContent", timeText);
            content.CloseComponent();
        };

        RenderFragment dialogActions = actions =>
        {
            actions.OpenComponent<MudButton>(25);
            actions.AddComponentParameter(26, "Variant", Variant.Filled);
            actions.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            RenderFragment cancelText = text => text.AddContent(29, "Cancel");
            actions.AddAttribute(28, "ChildContent", cancelText);
            actions.CloseComponent();
        };

        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", titleContent);
        builder.AddAttribute(9, "DialogContent", dialogContent);
        // DialogActions takes 24, after the content's last number 23, so sequence numbers stay
        // unique and rise in source order across the tree.
        builder.AddAttribute(24, "DialogActions", dialogActions);
        builder.CloseComponent();
    }
}
