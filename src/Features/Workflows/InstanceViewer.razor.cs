/*
 * Routes two URL forms to the Elsa Studio workflow instance viewer for authorised users. The
 * instanceId route value is forwarded as the viewer's InstanceId parameter.
 */
using Elsa.Studio.Workflows.Components.WorkflowInstanceViewer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AdminSite.Features.Workflows;

[Route("/workflows/instances/{instanceId}/view")]
[Route("/workflow-instances/{instanceId}")]
[Authorize]
public class InstanceViewer : ComponentBase
{
    /// <summary>
    /// The router fills this from the {instanceId} segment, matching the name case-insensitively.
    /// </summary>
    [Parameter] public string? InstanceId { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<WorkflowInstanceViewer>(0);
        builder.AddComponentParameter(1, "InstanceId", InstanceId);
        builder.CloseComponent();
    }
}
