/*
 * Posts approval requests for one or many pre-billing summaries to the workflow API. It reports
 * only whether the response status was successful.
 */
using System.Net.Http.Json;
using System;

namespace AdminSite.Services;

public class WorkflowService : IWorkflowService
{
    private readonly HttpClient _client;

    public WorkflowService(HttpClient client)
    {
        _client = client;
    }

    public async Task<bool> ApprovePreBillingSummary(string invoiceId)
    {
        // The anonymous object serialises to a JSON body with a single invoiceId property, and the
        // path resolves against the client's base address.
        var response = await _client.PostAsJsonAsync($"workflows/approveinvoice", new { invoiceId });
        return response.IsSuccessStatusCode;
    }

    public async Task<bool> BulkApprovePreBillingSummary(List<string> invoiceIds)
    {
        var response = await _client.PostAsJsonAsync($"workflows/bulkapproveinvoice", new { invoiceIds });
        return response.IsSuccessStatusCode;
    }
}
