/*
 * Holds the EventType value that the component's markup shows as a label, for authenticated users
 * only.
 */
using AdminSite.Components;
using Common.Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace AdminSite.Features.Events.Components
{
    [Authorize]
    public partial class EventTypeLabel : ComponentBase
    {
        [Parameter] public EventType EventType { get; set; }
    }
}
