/*
 * Backs an authorized page that loads one notification by its route id, saves edits to its name,
 * description and type, and deletes it after the user confirms. A failed load sets a flag instead
 * of throwing, while a failed save or delete shows an error snackbar. Edit mode is switched off
 * after a failed save and after each delete prompt.
 */
using Common.Contracts.Notifications;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace AdminSite.Features.Notifications;

[Authorize]
[Authorize(Policy = "read:notifications")]
[Route("/notifications/{Id}")]
public partial class Detail : ComponentBase
{
    [Inject]
    public required Common.Clients.LinenHub.ILinenHubApiClient renneDexDataService { get; set; }
    [Inject]
    public required NavigationManager navManager { get; set; }
    
    [Inject]
    public required ISnackbar snackbar { get; set; }
    [Inject]
    public required IDialogService dialogService { get; set; }
    
    [Parameter]
    public string? Id { get; set; }
    
    private bool editMode;
    
    private bool _doesNotExist;
    
    private GetNotificationResponse? _notification;
    
    private bool formIsValid;
    
    protected override async Task OnInitializedAsync()
    {
        // With no Id, the page keeps a null notification and does not mark it as missing.
        if (Id == null)
        {
            return;
        }

        // int.Parse throws on a non-numeric Id such as "abc", and the catch treats that the same
        // as a failed fetch.
        try
        {
            _notification = await renneDexDataService.Notifications.Get(new GetNotificationRequest() {Id = int.Parse(Id)}, default);
        }
        catch
        {
            _doesNotExist = true;
        }
    }
    
    private async Task SaveChanges()
    {
        // An invalid form or an unloaded notification gives the same error snackbar as a failed
        // update.
        if (!formIsValid || _notification?.Id == null)
        {
            NotificationsFailed();
            return;
        }

        try
        {
            await renneDexDataService.Notifications.Update(new UpdateNotificationRequest
            {
                Id = _notification!.Id,
                Name = _notification.Name,
                Description = _notification.Description,
                Type = _notification.Type
            }, default);
            snackbar.Add("Role Updated", Severity.Success);
        }
        catch
        {
            NotificationsFailed();
        }
    }
    
    void NotificationsFailed()
    {
        snackbar.Add("Role Failed to Update", Severity.Error);
        editMode = false;
    }

    private async Task ShowDeleteModal()
    {
        var result = await this.dialogService.ShowMessageBox(
            "Delete Notification",
            "Are you sure you want to delete this notification?",
            yesText: "Yes",
            noText: null,
            null);

        // The notification is deleted only when the dialog returns true and a loaded notification
        // has an id.
        if (result != null && (bool) result && _notification?.Id != null)
        {
            try
            {
                await renneDexDataService.Notifications.Delete(new DeleteNotificationRequest {Id = _notification.Id }, default);
                snackbar.Add("Notification Deleted", Severity.Success);
                // The page goes back to the list only after a successful delete.
                navManager.NavigateTo("/notifications");
            }
            catch
            {
                snackbar.Add("Notification Failed to Delete", Severity.Error);
            }
        }

        editMode = false;
    }
}
