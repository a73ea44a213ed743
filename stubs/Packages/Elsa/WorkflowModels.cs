// Stand-in for the Elsa Studio package, which no registry here serves: the workflow-server JSON that the
// workflow components read (see ElsaBackendClient).
using System.Text.Json;

namespace Elsa.Studio.Backend;

public class PagedList<T>
{
    public List<T> Items { get; set; } = [];
    public long TotalCount { get; set; }
}

public class WorkflowDefinitionSummary
{
    public string DefinitionId { get; set; } = "";
    public string? Name { get; set; }
    public string? Description { get; set; }
    public int Version { get; set; }
}

public class WorkflowDefinition : WorkflowDefinitionSummary
{
    public List<string> Activities { get; set; } = [];
}

public class WorkflowInstanceSummary
{
    public string Id { get; set; } = "";
    public string? DefinitionId { get; set; }
    public string? Name { get; set; }
    public string? Status { get; set; }
    public DateTimeOffset? CreatedAt { get; set; }
    public DateTimeOffset? FinishedAt { get; set; }
}

public class WorkflowInstance : WorkflowInstanceSummary
{
    public JsonElement? Input { get; set; }
}
