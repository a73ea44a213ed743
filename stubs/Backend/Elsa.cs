// Stand-in for the Elsa workflow server: the two invoice-approval endpoints that the app's WorkflowService
// posts to record a finished instance of their workflow, and the elsa/api routes that the Studio
// stand-in components read (the seeded definitions and the recorded instances).
using System.Text.Json;
using System.Text.Json.Nodes;
using Elsa.Studio.Backend;

namespace Backend;

public static class ElsaServer
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/workflows/approveinvoice", (JsonObject input, Store store) =>
        {
            Http.Check((input["invoiceId"] is not JsonValue id || string.IsNullOrEmpty(id.ToString()), "invoiceId", "An invoice id is required"));
            return Http.Run(store, () => new { instanceId = Record(store, "approve-invoice", input, [input["invoiceId"]!.ToString()]) });
        });

        app.MapPost("/workflows/bulkapproveinvoice", (JsonObject input, Store store) =>
        {
            Http.Check((input["invoiceIds"] is not JsonArray { Count: > 0 }, "invoiceIds", "At least one invoice id is required"));
            return Http.Run(store, () => new { instanceId = Record(store, "bulk-approve-invoice", input, input["invoiceIds"]!.AsArray().Select(x => x?.ToString()).ToList()) });
        });

        var elsa = app.MapGroup("/elsa/api");

        // Every definition is returned in a single page, with TotalCount equal to the number of
        // items. The page and pageSize query values, which the Elsa definitions list honours, are
        // never read here.
        elsa.MapGet("/workflow-definitions", (Store store) => Http.Run(store, () => new PagedList<WorkflowDefinitionSummary>
        {
            Items = store.WorkflowDefinitions.Select(d => new WorkflowDefinitionSummary
            {
                DefinitionId = d.DefinitionId,
                Name = d.Name,
                Description = d.Description,
                Version = d.Version,
            }).ToList(),
            TotalCount = store.WorkflowDefinitions.Count,
        }));

        elsa.MapGet("/workflow-definitions/{definitionId}", (string definitionId, Store store) =>
        {
            lock (store)
            {
                var d = store.WorkflowDefinitions.FirstOrDefault(x => x.DefinitionId == definitionId);
                return d is null
                    ? Results.NotFound()
                    : Results.Ok(new WorkflowDefinition
                    {
                        DefinitionId = d.DefinitionId,
                        Name = d.Name,
                        Description = d.Description,
                        Version = d.Version,
                        Activities = d.Activities.ToList(),
                    });
            }
        });

        elsa.MapGet("/workflow-instances", (Store store) => Http.Run(store, () => new PagedList<WorkflowInstanceSummary>
        {
            Items = store.WorkflowInstances.OrderByDescending(i => i.CreatedAt).Select(i => Summary(i, new WorkflowInstanceSummary())).ToList(),
            TotalCount = store.WorkflowInstances.Count,
        }));

        elsa.MapGet("/workflow-instances/{id}", (string id, Store store) =>
        {
            lock (store)
            {
                var run = store.WorkflowInstances.FirstOrDefault(x => x.Id == id);
                if (run is null)
                {
                    return Results.NotFound();
                }
                var instance = Summary(run, new WorkflowInstance());
                instance.Input = JsonSerializer.SerializeToElement(run.Input);
                return Results.Ok(instance);
            }
        });
    }

    static T Summary<T>(WorkflowRun run, T summary) where T : WorkflowInstanceSummary
    {
        summary.Id = run.Id;
        summary.DefinitionId = run.DefinitionId;
        summary.Name = run.Name;
        summary.Status = run.Status;
        summary.CreatedAt = run.CreatedAt;
        summary.FinishedAt = run.FinishedAt;
        return summary;
    }

    /// <summary>
    /// Runs the definition to completion (it has no steps here) and keeps the instance, linking the
    /// pre-billing summaries of the invoice ids to it.
    /// </summary>
    static string Record(Store store, string definitionId, JsonObject input, List<string?> invoiceIds)
    {
        var definition = store.WorkflowDefinitions.First(d => d.DefinitionId == definitionId);
        var now = DateTimeOffset.Now;
        var run = new WorkflowRun
        {
            Id = Guid.NewGuid().ToString("N"),
            DefinitionId = definition.DefinitionId,
            Name = definition.Name,
            Status = "Finished",
            CreatedAt = now,
            FinishedAt = now,
            Input = input,
        };
        store.WorkflowInstances.Add(run);
        foreach (var summary in store.PreBillingSummaries.Where(p => invoiceIds.Contains(p.Id.ToString())))
        {
            summary.InstanceRef = run.Id;
        }
        return run.Id;
    }
}
