// Stand-in for the Elsa Studio package, which no registry here serves: reads the workflow server's API
// (BackendOptions.Url) through the named client that AddRemoteBackend registers.
using System.Net;
using System.Net.Http.Json;

namespace Elsa.Studio.Backend;

public class ElsaBackendClient(IHttpClientFactory httpClientFactory)
{
    public const string HttpClientName = "ElsaBackend";

    public async Task<List<WorkflowDefinitionSummary>> ListDefinitionsAsync(CancellationToken cancellationToken = default)
    {
        var page = await CreateClient().GetFromJsonAsync<PagedList<WorkflowDefinitionSummary>>("workflow-definitions", cancellationToken);
        return page?.Items ?? [];
    }

    /// <summary>Null when the server knows no definition with that id.</summary>
    public Task<WorkflowDefinition?> GetDefinitionAsync(string definitionId, CancellationToken cancellationToken = default) =>
        GetOrNullAsync<WorkflowDefinition>($"workflow-definitions/{Uri.EscapeDataString(definitionId)}", cancellationToken);

    public async Task<List<WorkflowInstanceSummary>> ListInstancesAsync(CancellationToken cancellationToken = default)
    {
        var page = await CreateClient().GetFromJsonAsync<PagedList<WorkflowInstanceSummary>>("workflow-instances", cancellationToken);
        return page?.Items ?? [];
    }

    /// <summary>Null when the server knows no instance with that id.</summary>
    public Task<WorkflowInstance?> GetInstanceAsync(string instanceId, CancellationToken cancellationToken = default) =>
        GetOrNullAsync<WorkflowInstance>($"workflow-instances/{Uri.EscapeDataString(instanceId)}", cancellationToken);

    private HttpClient CreateClient() => httpClientFactory.CreateClient(HttpClientName);

    private async Task<T?> GetOrNullAsync<T>(string path, CancellationToken cancellationToken) where T : class
    {
        using var response = await CreateClient().GetAsync(path, cancellationToken);
        if (response.StatusCode == HttpStatusCode.NotFound) return null;

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>(cancellationToken);
    }
}
