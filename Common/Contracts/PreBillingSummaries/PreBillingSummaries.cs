/*
 * Pre-billing summary API contracts: permissions, bulk approval by a list of ids, one summary with
 * its line items, a filtered paged list and a status-only patch. Line items come from the
 * PreBillingSummaryLineItem model in Common.Models.
 */
using Common.Core.Models;
using Common.Models;

namespace Common.Contracts.PreBillingSummaries;

public static class Permissions
{
    public const string ReadPreBillingSummaries = "read:prebillingsummaries";
    public const string WritePreBillingSummaries = "write:prebillingsummaries";
}

public class BulkApprovePreBillingSummaryRequest
{
    /// <summary>
    /// Starts as an empty list, so a body that leaves out Ids gives no ids rather than null.
    /// </summary>
    public List<int> Ids { get; set; } = new();
}

public class BulkApprovePreBillingSummaryResponse
{
    /// <summary>
    /// The response's Ids list also starts empty.
    /// </summary>
    public List<int> Ids { get; set; } = new();
}

public class GetPreBillingSummaryRequest
{
    public int Id { get; set; }
}

public class GetPreBillingSummaryResponse
{
    /// <summary>
    /// Details is nullable, so a summary can come back without details. When Details is created,
    /// its LineItems list starts empty.
    /// </summary>
    public PreBillingSummaryDetails? Details { get; set; }
    public PreBillingSummaryStatus StatusCode { get; set; }
    public string? InvoiceNumber { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int CustomerId { get; set; }
    public string? InstanceRef { get; set; }
}

public class PreBillingSummaryDetails
{
    public List<PreBillingSummaryLineItem> LineItems { get; set; } = new();
}

/// <summary>
/// Carries two date pairs, the CheckForThis dates and the Filter dates, plus a single StatusCode
/// and a StatusCodes list. All of them are nullable.
/// </summary>
public class ListPreBillingSummariesRequest
{
    public int? CustomerId { get; set; }
    public DateTime? CheckForThisStartDate { get; set; }
    public DateTime? CheckForThisEndDate { get; set; }
    public PreBillingSummaryStatus? StatusCode { get; set; }
    public List<int>? CustomerIds { get; set; }
    /// <summary>
    /// A nullable bool, so null, true and false are three different filter values.
    /// </summary>
    public bool? IsEmpty { get; set; }
    public List<PreBillingSummaryStatus>? StatusCodes { get; set; }
    public DateTime? FilterStartDate { get; set; }
    public DateTime? FilterEndDate { get; set; }
    public int PageSize { get; set; }
    public int PageNumber { get; set; }
    public int? RegionId { get; set; }
}

public class ListPreBillingSummariesResponse
{
    public int Id { get; set; }
    public string? CustomerName { get; set; }
    public DateTime StatementDate { get; set; }
    public string? CustomerCode { get; set; }
    public PreBillingSummaryStatus StatusCode { get; set; }
    public string? BillingRegionName { get; set; }
}

/// <summary>
/// Carries only the summary's Id and the new StatusCode.
/// </summary>
public class PatchPreBillingSummaryRequest
{
    public int Id { get; set; }
    public PreBillingSummaryStatus StatusCode { get; set; }
}

public class PatchPreBillingSummaryResponse
{
    public int Id { get; set; }
}
