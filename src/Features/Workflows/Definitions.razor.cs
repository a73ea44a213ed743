/*
 * Shows the Elsa Studio workflow definition list at /workflow-definitions for authorised users.
 * When the list raises its edit callback with a definition id, the page navigates to the route
 * that DefinitionEditor serves.
 */
using Elsa.Studio.Workflows.Components.WorkflowDefinitionList;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AdminSite.Features.Workflows;

[Route("/workflow-definitions")]
[Authorize]
public class Definitions : ComponentBase
{
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    
    /// <summary>
    /// The relative path resolves against the app's base URI, so an id of abc leads to
    /// /workflow-definitions/abc.
    /// </summary>
    private void OnEditWorkflowDefinition(string definitionId) => NavigationManager.NavigateTo($"workflow-definitions/{definitionId}");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<WorkflowDefinitionList>(0);
        // Passing this as the receiver makes the page re-render after the callback has run.
        builder.AddComponentParameter(1, "EditWorkflowDefinition", EventCallback.Factory.Create<string>(this, OnEditWorkflowDefinition));
        builder.CloseComponent();
    }
}
