/*
 * Dialog for creating a notification. On init it loads the permission list from the hub client. On
 * submit it sends the bound request to the hub client; success shows a success snackbar and
 * navigates to the new notification's page, while an exception shows an error snackbar. Both paths
 * then close the dialog with Ok(true).
 */
using Common.Clients.LinenHub;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Common.Contracts.Auth.Permissions;
using Common.Contracts.Notifications;
using MudBlazor;

namespace AdminSite.Features.Notifications.Components;

[Authorize]
public partial class AddNotificationDialog : ComponentBase
{
    [CascadingParameter] public required MudDialogInstance MudDialog { get; set; }
    bool _open = false;
    [Parameter]
    public bool Open
    {
        get => _open;
        set
        {
            // Skipping unchanged values keeps OpenChanged from firing when a parent's two-way
            // binding writes back the same value.
            if (_open == value) return;
            _open = value;
            OpenChanged.InvokeAsync(value);
        }
    }
    [Parameter]
    public EventCallback<bool> OpenChanged { get; set; }
    [Inject] public required ILinenHubApiClient _lhClient { get; set; }
    [Inject] public required NavigationManager _navManager { get; set; }
    [Inject] public required ISnackbar _snackbarService { get; set; }
    private CreateNotificationRequest? _notification = new();
    List<ListPermissionsResponse>? _allPermissions;
    protected override async Task OnInitializedAsync()
    {
        var allPermissions = await _lhClient.Permissions.List();
        // Copies the returned sequence into a list.
        _allPermissions = [.. allPermissions];
    }


    private async Task SubmitAsync()
    {
        try
        {
            var response = await _lhClient.Notifications.Create(_notification);
            _snackbarService.Add("Notification Added Successfully", Severity.Success);
            _navManager.NavigateTo($"notifications/{response.Id}");
        }
        catch (Exception)
        {
            _snackbarService.Add("Notification Failed to Add", Severity.Error);
            // Writes the backing field directly, so OpenChanged is not raised here.
            _open = false;
        }
        // Reached after both success and a caught failure, so the caller receives Ok(true) even
        // when creation failed.
        MudDialog.Close(DialogResult.Ok(true));
    }

    void Cancel() => MudDialog.Cancel();
}
