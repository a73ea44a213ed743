/*
 * Declares an empty, authorized component that renders no content of its own.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace AdminSite.Features.Devices.Components.Detail.Tabs;

[Authorize]
public class RecentEvents : ComponentBase
{
}
