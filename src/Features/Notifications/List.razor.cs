/*
 * Notifications list page at /notifications, guarded by the read:notifications policy. On init it
 * fetches notifications with a default request and keeps them for rendering. The add action opens
 * AddNotificationDialog as a modal and does not wait for its result.
 */
using Common.Clients.LinenHub;
using Common.Contracts.Notifications;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using AdminSite.Features.Notifications.Components;
using AdminSite.Models;


namespace AdminSite.Features.Notifications;

[Authorize]
[Authorize(Policy = "read:notifications")]
[Route("/notifications")]
public partial class List : LinenHubComponentBase
{
    bool _addNotificationOpen = false;
    List<ListNotificationResponse>? _notifications;
    protected override async Task OnInitializedAsync()
    {
        _notifications = await LoadNotifications();
    }

    async Task<List<ListNotificationResponse>> LoadNotifications()
    {
        var notifications = await LinenHubClient.Notifications.List(new ListNotificationRequest());
        // Null Data becomes an empty list, so after loading _notifications is non-null. It stays
        // null only before loading finishes.
        return notifications.Data?.ToList() ?? [];
    }

    void InvokeAddDialog()
    {
        DialogParameters parameters = new();
        // Turning off BackdropClick means a click outside does not dismiss the dialog; it closes
        // only through the close button or its own actions.
        DialogOptions options = new()
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Medium,
            FullWidth = true,
            BackdropClick = false,
            BackgroundClass = "blur-background",
        };
        // No parameters are passed, and the list is not reloaded afterwards.
        DialogService.Show<AddNotificationDialog>("Add Notification", parameters, options);
    }
}
