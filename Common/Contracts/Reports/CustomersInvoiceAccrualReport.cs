/*
 * Customer invoice accrual report: the request gives a date range and an optional billing region,
 * and the response lists quantities per customer and product and writes them as CSV.
 */
namespace Common.Contracts.Reports.CustomersInvoiceAccrualReport;

public class CustomersInvoiceAccrualRequest
{
    public int? BillingRegionId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}

public class CustomersInvoiceAccrualResponse
{
    public List<AccrualData> Data { get; set; } = new();

    /// <summary>
    /// Writes one header, then one six-cell row per AccrualData in the header's column order.
    /// Reordering either list alone would misalign the columns.
    /// </summary>
    public byte[] ToCSVBytes()
    {
        var csv = new CsvBuilder();
        csv.AddRow(["Customer Code", "Customer", "Billing Region", "SKU", "Product", "Quantity"]);
        foreach (var row in Data)
        {
            csv.AddRow([row.CustomerCode, row.CustomerName, row.BillingRegionName, row.ProductSku, row.ProductDescription, row.Quantity]);
        }
        return csv.ToBytes();
    }

    /// <summary>One customer's accrued quantity of one product over the period.</summary>
    public class AccrualData
    {
        public string? CustomerCode { get; set; }
        public string? CustomerName { get; set; }
        public string? BillingRegionName { get; set; }
        public string? ProductSku { get; set; }
        public string? ProductDescription { get; set; }
        public int Quantity { get; set; }
    }
}
