/*
 * Approves pre-billing summaries by invoice id, one at a time or in bulk, returning a bool for the
 * outcome.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AdminSite.Services;

public interface IWorkflowService
{
    Task<bool> ApprovePreBillingSummary(string invoiceId);
    Task<bool> BulkApprovePreBillingSummary(List<string> invoiceIds);
}
