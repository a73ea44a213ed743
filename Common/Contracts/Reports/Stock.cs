/*
 * Stock report request and response, where the response turns its dated rows into CSV bytes.
 * ToCsvBytes writes a header of Date, Type and the product names, then hands each report line to
 * AddLine, which passes it to CsvBuilder. Counts are read by product key through CsvBuilder.At, so
 * a short list gives 0. The discrepancy compares each row with the one before it, so the order of
 * Data matters.
 */
namespace Common.Contracts.Reports.Stock;

public class StockReportRequest
{
    public int PortalId { get; set; }
    /// <summary>yyyy-MM-dd.</summary>
    public string StartDate { get; set; } = string.Empty;
    /// <summary>yyyy-MM-dd.</summary>
    public string EndDate { get; set; } = string.Empty;
}

public class StockReportResponse
{
    public List<StockRecData> Data { get; set; } = new();
    public ReportMeta Meta { get; set; } = new();

    /// <summary>
    /// The first row gives the starting inventory. Each later row gives pickups, inventory and the
    /// discrepancy: pickups + inventory - the previous row's inventory.
    /// </summary>
    public byte[] ToCsvBytes()
    {
        var csv = new CsvBuilder();
        var header = new List<object?> { "Date", "Type" };
        header.AddRange(Meta.Products.Values);
        csv.AddRow(header);

        // Keys come from the same dictionary as the header's Values, so each count column sits
        // under its product's name.
        var indexes = Meta.Products.Keys.ToList();
        for (var i = 0; i < Data.Count; i++)
        {
            var row = Data[i];
            // The first row has no earlier row to compare with, so it gets only an inventory line.
            // An empty Data yields just the header.
            if (i == 0)
            {
                AddLine(csv, row.OTimeStampCaption, "Inventory", indexes.Select(k => CsvBuilder.At(row.InventoryList, k)));
                continue;
            }

            var previous = Data[i - 1];
            AddLine(csv, row.OTimeStampCaption, "Pickups", indexes.Select(k => CsvBuilder.At(row.PickupList, k)));
            AddLine(csv, row.OTimeStampCaption, "Inventory", indexes.Select(k => CsvBuilder.At(row.InventoryList, k)));
            // Example: 4 pickups, 10 inventory and a previous inventory of 12 give 4 + 10 - 12 =
            // 2.
            AddLine(csv, row.OTimeStampCaption, "Discrepancy", indexes.Select(k =>
                CsvBuilder.At(row.PickupList, k) + CsvBuilder.At(row.InventoryList, k) - CsvBuilder.At(previous.InventoryList, k)));
        }
        return csv.ToBytes();
    }

    private static void AddLine(CsvBuilder csv, string? date, string type, IEnumerable<int> counts)
    {
        var line = new List<object?> { date, type };
        line.AddRange(counts.Cast<object?>());
        csv.AddRow(line);
    }

    public class StockRecData
    {
        public string? OTimeStampCaption { get; set; }
        /// <summary>Inventory counts, indexed by the keys of Meta.Products.</summary>
        public List<int> InventoryList { get; set; } = new();
        /// <summary>Pickup counts, indexed by the keys of Meta.Products.</summary>
        public List<int> PickupList { get; set; } = new();
    }
}
