/*
 * Routes two URL forms to the Elsa Studio workflow definition editor for authorised users. The
 * definitionId route value is passed straight through as the editor's DefinitionId parameter.
 */
using Elsa.Studio.Workflows.Components.WorkflowDefinitionEditor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AdminSite.Features.Workflows;

[Authorize]
[Route("/workflow-definitions/{definitionId}")]
[Route("/workflows/definitions/{definitionId}/edit")]
public class DefinitionEditor : ComponentBase
{
    [Parameter] public string? DefinitionId { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<WorkflowDefinitionEditor>(0);
        // The name string must match a property on the child component exactly, because Blazor
        // only checks it at render time.
        builder.AddComponentParameter(1, "DefinitionId", DefinitionId);
        builder.CloseComponent();
    }
}
