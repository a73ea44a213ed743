/*
 * Stock movement report: the request filters by customer, billing region or region over a
 * yyyy-MM-dd range. Each response row holds pickup and return counts per product. ToCSVBytes takes
 * its product headers from Meta.Products values, and AddLine reads the counts at Meta.Products
 * keys. Headers and counts line up only because both read the same Products collection in the same
 * order. Each data row becomes two CSV lines, pickups first and returns second.
 */
using System.Globalization;

namespace Common.Contracts.Reports.StockMovement;

public class StockMovementRequest
{
    public int? CustomerId { get; set; }
    public int? BillingRegionId { get; set; }
    public int? RegionId { get; set; }
    /// <summary>yyyy-MM-dd.</summary>
    public string StartDate { get; set; } = string.Empty;
    /// <summary>yyyy-MM-dd.</summary>
    public string EndDate { get; set; } = string.Empty;
}

public class StockMovementResponse
{
    public List<StockMovementData> Data { get; set; } = new();
    public ReportMeta Meta { get; set; } = new();

    /// <summary>
    /// One line of pickups and one of returns per row; detail mode adds a leading Date column.
    /// </summary>
    public byte[] ToCSVBytes(bool detailMode)
    {
        var csv = new CsvBuilder();
        var header = new List<object?>();
        // The Date header appears only in detail mode, matching the timestamp cell that AddLine
        // puts first.
        if (detailMode)
        {
            header.Add("Date");
        }
        header.AddRange(["Name", "Billing Region Id", "Code", "Type"]);
        header.AddRange(Meta.Products.Values);
        csv.AddRow(header);

        foreach (var row in Data)
        {
            AddLine(csv, row, detailMode, "Pickups", row.PickupList);
            AddLine(csv, row, detailMode, "Returns", row.ReturnList);
        }
        return csv.ToBytes();
    }

    /// <summary>
    /// Example: if Products has keys 0 and 3 and PickupList is [5, 2, 0, 7], the pickup line gets 5
    /// and 7 after its four leading cells.
    /// </summary>
    private void AddLine(CsvBuilder csv, StockMovementData row, bool detailMode, string type, List<int> counts)
    {
        var line = new List<object?>();
        if (detailMode)
        {
            // Date and time share one cell here, unlike the audit log. A null Timestamp gives a
            // null cell.
            line.Add(row.Timestamp?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }
        line.AddRange([row.CustomerName, row.BillingRegionId, row.CustomerCode, type]);
        line.AddRange(Meta.Products.Keys.Select(index => (object?)CsvBuilder.At(counts, index)));
        csv.AddRow(line);
    }

    public class StockMovementData
    {
        public DateTime? Timestamp { get; set; }
        public string? CustomerName { get; set; }
        public int BillingRegionId { get; set; }
        public string? CustomerCode { get; set; }
        /// <summary>Pickup counts, indexed by the keys of Meta.Products.</summary>
        public List<int> PickupList { get; set; } = new();
        /// <summary>Return counts, indexed by the keys of Meta.Products.</summary>
        public List<int> ReturnList { get; set; } = new();
    }
}
