/*
 * Holds the stock movement report's region, optional customer, billing region, date range and
 * detail flag. It turns them into a query string and a download file name.
 */
using System;
using System.Collections.Generic;
using MudBlazor;

namespace AdminSite.Features.Reports.Models
{
    public class StockMovementFilter
    {
        public int RegionId { get; set; } = 0;
        public int? CustomerId { get; set; } = null;
        public int BillingRegionId { get; set; } = 0;
        public DateTime FromDate { get { return ReportDateRange.Start.GetValueOrDefault(); } }
        public DateTime ToDate { get { return ReportDateRange.End.GetValueOrDefault(); } }

        public DateRange ReportDateRange { get; set; } = new DateRange(DateTime.Now.Date.AddDays(-6).Date, DateTime.Now.Date);
        public bool DetailMode { get; set; } = false;
        /// <summary>
        /// A null CustomerId renders as "customer=" with an empty value. DetailMode renders as
        /// "True" or "False".
        /// </summary>
        public string ToParamStr { get => $"fromDate={FromDate:yyyy-MM-dd}&toDate={ToDate:yyyy-MM-dd}&region={RegionId}&customer={CustomerId}&detail={DetailMode}"; }

        /// <summary>
        /// With a null CustomerId the name contains "_C_". The suffix is "_Detail" or "_Summary",
        /// matching DetailMode.
        /// </summary>
        public string DefaultFilename { 
            get
            {
                if (DetailMode) return $"LH_Stock_Movement_R{RegionId}_C{CustomerId}_{FromDate:yyyy-MM-dd}_{ToDate:yyyy-MM-dd}_Detail.csv";
                return $"LH_Stock_Movement_R{RegionId}_C{CustomerId}_{FromDate:yyyy-MM-dd}_{ToDate:yyyy-MM-dd}_Summary.csv";
            }
        }
    }
}
