/*
 * Filter panel for the admin-user list: each handler creates the request if it is null, sets at
 * most one filter field, then raises RequestChanged so the parent receives the updated filters.
 */
using Common.Contracts.AdminUsers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace AdminSite.Features.AdminUser.Components;

[Authorize]
public partial class AdminUserAdvancedSearch
{
    bool _advancedSearchExpanded = true;
    private CancellationTokenSource _cts = new();

    [Inject]
    public required Common.Clients.LinenHub.ILinenHubApiClient client { get; set; }

    [EditorRequired, Parameter]
    public ListAdminUserRequest? Request { get; set; }
    [EditorRequired, Parameter]
    public EventCallback<ListAdminUserRequest> RequestChanged { get; set; }

    private async Task ClearDate()
    {
        // Sets no field; it only makes sure Request exists and tells the parent.
        Request ??= new();
        await RequestChanged.InvokeAsync(Request);
    }

    private async Task OnAccessLHChanged(bool? value)
    {
        Request ??= new();
        Request.AccessLH = value;
        // The same instance goes back, so a parent that bound its own request gets that object
        // updated.
        await RequestChanged.InvokeAsync(Request);
    }

    private async Task OnAccessWebChanged(bool? value)
    {
        Request ??= new();
        Request.AccessWeb = value;
        await RequestChanged.InvokeAsync(Request);
    }

    private async Task EnabledChanged(bool? value)
    {
        Request ??= new();
        Request.Enabled = value;
        await RequestChanged.InvokeAsync(Request);
    }

}
