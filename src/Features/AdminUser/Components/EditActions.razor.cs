/*
 * Action bar for the admin user page that takes its state as parameters and raises parent
 * callbacks for save, delete and password change.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace AdminSite.Features.AdminUser.Components;

[Authorize]
public partial class EditActions
{
    [Parameter] public bool EditMode { get; set; }
    [Parameter] public bool IsAdminUser { get; set; }
    [Parameter] public bool IsFormValid { get; set; }
    [Parameter] public EventCallback<bool> EditModeChanged { get; set; }

    [Parameter] public EventCallback OnSave { get; set; }
    [Parameter] public EventCallback OnDelete { get; set; }
    [Parameter] public EventCallback OnChangePassword { get; set; }

    public void ToggleEditMode()
    {
        // The value is flipped before invoking, so the parent receives the new state: false
        // becomes true and true is sent.
        EditMode = !EditMode;
        EditModeChanged.InvokeAsync(EditMode);
    }
}
