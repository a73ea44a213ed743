/*
 * Renders the edit controls for a form whose edit state belongs to the parent: outside edit mode a
 * single Edit button, inside it a Cancel button and a Save Changes button. Edit and Cancel both
 * run ToggleEditMode, which flips the EditMode parameter locally and reports the new value through
 * EditModeChanged so the parent can keep its own flag in step. Save only invokes OnSave and leaves
 * the mode change to the parent.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace AdminSite.Features.Profile.Components;

[Authorize]
public class EditActions : ComponentBase
{
    [Parameter]
    public bool EditMode { get; set; } = false;

    [Parameter]
    public EventCallback<bool> EditModeChanged { get; set; }

    [Parameter]
    public EventCallback OnSave { get; set; }

    [Parameter]
    public bool IsFormValid { get; set; }

    /// <summary>
    /// The flag is flipped first so the value passed to EditModeChanged is the new state, e.g.
    /// false becomes true and the parent receives true.
    /// </summary>
    public void ToggleEditMode()
    {
        EditMode = !EditMode;
        EditModeChanged.InvokeAsync(EditMode);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!EditMode)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Filled);
            builder.AddComponentParameter(2, "Color", Color.Info);
            builder.AddComponentParameter(3, "Class", "pa-2 mx-2");
            builder.AddComponentParameter(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleEditMode));
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, "Edit")));
            builder.CloseComponent();
            return;
        }

        // Cancel goes through the same ToggleEditMode as Edit, so it only switches the mode back
        // and sends nothing to OnSave.
        builder.OpenComponent<MudButton>(7);
        builder.AddComponentParameter(8, "Variant", Variant.Filled);
        builder.AddComponentParameter(9, "Color", Color.Secondary);
        builder.AddComponentParameter(10, "Class", "pa-2 mx-2");
        builder.AddComponentParameter(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleEditMode));
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(15);
        builder.AddComponentParameter(16, "Variant", Variant.Filled);
        builder.AddComponentParameter(17, "Color", Color.Primary);
        // Save stays unclickable while the parent reports IsFormValid as false.
        builder.AddComponentParameter(18, "Disabled", !IsFormValid);
        builder.AddComponentParameter(19, "Class", "pa-2 mx-2");
        builder.AddComponentParameter(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
        builder.AddComponentParameter(21, "ChildContent", (RenderFragment)(text => text.AddContent(22, "Save Changes")));
        builder.CloseComponent();
    }
}
