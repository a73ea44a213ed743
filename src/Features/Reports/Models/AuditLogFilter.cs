/*
 * Holds the audit log report's criteria: region, portal, optional customer, billing region, audit
 * code, severity, row limit, sort direction, description text and a MudBlazor date range. FromDate
 * and ToDate read the range bounds, and the time properties edit the time of day inside those
 * bounds.
 */
using System;
using System.Collections.Generic;
using MudBlazor;

namespace AdminSite.Features.Reports.Models
{
    public class AuditLogFilter
    {
        public int RegionId { get; set; } = 0;
        public int PortalId { get; set; } = 0;
        public int? CustomerId { get; set; } = null;
        public int BillingRegionId { get; set; } = 0;
        public int AuditCode { get; set; } = 0;
        public int Severity { get; set; } = 0;
        public int Limit { get; set; } = 10000; // Max 10000 Rows
        /// <summary>
        /// An unset bound yields DateTime's default value rather than null.
        /// </summary>
        public DateTime FromDate { get { return ReportDateRange.Start.GetValueOrDefault(); } }
        public DateTime ToDate { get { return ReportDateRange.End.GetValueOrDefault(); } }

        /// <summary>
        /// By default the range covers the last seven days including today, with both ends at
        /// midnight.
        /// </summary>
        public DateRange ReportDateRange { get; set; } = new DateRange(DateTime.Now.Date.AddDays(-6).Date, DateTime.Now.Date);
        public bool SortAsc { get; set; } = true;
        public string Description { get; set; } = string.Empty;

        public TimeSpan? ReportFromTime
        {
            get => ReportDateRange.Start?.TimeOfDay;
            // The time is added to the bound's date, so an end date at midnight with 23:59 becomes
            // 23:59 that day. A null bound or a null value leaves the bound null.
            set => ReportDateRange.Start = ReportDateRange.Start?.Date + value;
        }
        public TimeSpan? ReportToTime
        {
            get => ReportDateRange.End?.TimeOfDay;
            set => ReportDateRange.End = ReportDateRange.End?.Date + value;
        }
        /// <summary>
        /// Only the date parts appear in the name, so any time set through the time properties is
        /// dropped.
        /// </summary>
        public string DefaultFilename { get => $"RALS_AuditLog_R{RegionId}_P{PortalId}_{FromDate:yyyy-MM-dd}_{ToDate:yyyy-MM-dd}.csv"; }
    }
}
