/*
 * Shows the Elsa Studio workflow instance list at /workflow-instances for authorised users. The
 * list's view callback becomes navigation to that instance's viewer page.
 */
using Elsa.Studio.Workflows.Components.WorkflowInstanceList;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AdminSite.Features.Workflows;

[Route("/workflow-instances")]
[Authorize]
public class Instances : ComponentBase
{
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    /// <summary>
    /// The path is relative, so an id of abc resolves against the base URI to
    /// /workflow-instances/abc, which is the route InstanceViewer serves.
    /// </summary>
    private void OnViewWorkflowInstance(string instanceId) => NavigationManager.NavigateTo($"workflow-instances/{instanceId}");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<WorkflowInstanceList>(0);
        builder.AddComponentParameter(1, "ViewWorkflowInstance", EventCallback.Factory.Create<string>(this, OnViewWorkflowInstance));
        builder.CloseComponent();
    }
}
