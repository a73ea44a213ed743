/*
 * One pre-billing line: a product's external reference, description and quantity.
 */
namespace Common.Models;

public class PreBillingSummaryLineItem
{
    public string? ProductExternalRef { get; set; }
    public string? Description { get; set; }
    public int Quantity { get; set; }
}
