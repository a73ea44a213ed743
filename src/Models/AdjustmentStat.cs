/*
 * Holds one adjustment row: its position, the product and a quantity.
 */
using Common.Contracts.Products;

namespace AdminSite.Models
{
    public class AdjustmentStat
    {
        public int Index { get; set; }
        public ListProductResponse Product { get; set; }
        public int Quantity { get; set; }
    }
}
