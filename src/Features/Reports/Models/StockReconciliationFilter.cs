/*
 * Holds the stock reconciliation report's portal and date range, and builds its query string and
 * download name.
 */
using System;
using System.Collections.Generic;
using MudBlazor;

namespace AdminSite.Features.Reports.Models
{
    public class StockReconciliationFilter
    {
        public int PortalId { get; set; } = 0;
        public DateTime FromDate { get { return ReportDateRange.Start.GetValueOrDefault(); } }
        public DateTime ToDate { get { return ReportDateRange.End.GetValueOrDefault(); } }
        public DateRange ReportDateRange { get; set; } = new DateRange(DateTime.Now.Date.AddDays(-6).Date, DateTime.Now.Date);
        public string ToParamStr { get => $"fromDate={FromDate:yyyy-MM-dd}&toDate={ToDate:yyyy-MM-dd}&portal={PortalId}"; }
        /// <summary>
        /// The region is not stored on this filter, so the caller supplies it. A null regionId
        /// produces "_R_" in the name.
        /// </summary>
        public string DefaultFilename(int? regionId) { return $"RALS_Stock_Reconciliation_R{regionId}_P{PortalId}_{FromDate:yyyy-MM-dd}_{ToDate:yyyy-MM-dd}.csv";  }
    }
}
