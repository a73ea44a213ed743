/*
 * Audit log report contracts. The request is filtered and page-limited, with dates as yyyy-MM-dd
 * strings. The response holds rows plus a next-page link and can write itself out as CSV through
 * CsvBuilder.
 */
using System.Globalization;

namespace Common.Contracts.Reports.AuditLog;

public class AuditLogRequest
{
    public int PortalId { get; set; }
    public int? CustomerId { get; set; }
    public int? AuditCode { get; set; }
    public string? Description { get; set; }
    public bool SortAsc { get; set; }
    /// <summary>yyyy-MM-dd.</summary>
    public string FromDate { get; set; } = string.Empty;
    /// <summary>yyyy-MM-dd.</summary>
    public string ToDate { get; set; } = string.Empty;
    public int PageLimit { get; set; }
    public int LogSeverity { get; set; }
    public int? RegionId { get; set; }
    public int? BillingRegionId { get; set; }
}

public class AuditLogResponse
{
    public List<AuditLogData> Data { get; set; } = new();
    public AuditLogMetadata Metadata { get; set; } = new();

    /// <summary>
    /// The header and every data row have six cells in the same order, so changing one without the
    /// other misaligns columns. A null TimeStamp makes both the date cell and the time cell null.
    /// The invariant culture keeps digits and separators the same whatever culture the server uses.
    /// </summary>
    public byte[] ToCSVBytes()
    {
        var csv = new CsvBuilder();
        csv.AddRow(["Date", "Time", "Level", "Customer", "Billing Region Id", "Description"]);
        foreach (var row in Data)
        {
            csv.AddRow(
            [
                row.TimeStamp?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                row.TimeStamp?.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                row.Severity,
                row.CustomerName,
                row.BillingRegionId,
                row.Description,
            ]);
        }
        return csv.ToBytes();
    }

    public class AuditLogData
    {
        public DateTime? TimeStamp { get; set; }
        public string? Severity { get; set; }
        public string? CustomerName { get; set; }
        /// <summary>
        /// BillingRegionId is not nullable, so a row that never sets it writes 0 in the Billing
        /// Region Id column.
        /// </summary>
        public int BillingRegionId { get; set; }
        public string? Description { get; set; }
    }
}

public class AuditLogMetadata
{
    /// <summary>Set when more entries exist than PageLimit allowed.</summary>
    public string? NextPageURI { get; set; }
}
