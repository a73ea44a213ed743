/*
 * Holds the customer accrual report's region, billing region and date range. By default the range
 * covers the last seven days. It also builds a download name from the dates and the billing region
 * id.
 */
using System;
using System.Collections.Generic;
using MudBlazor;

namespace AdminSite.Features.Reports.Models
{
    public class CustomerAccrualFilter
    {
        public int RegionId { get; set; } = 0;
        public int BillingRegionId { get; set; } = 0;
        public DateTime FromDate { get { return ReportDateRange.Start.GetValueOrDefault(); } }
        public DateTime ToDate { get { return ReportDateRange.End.GetValueOrDefault(); } }
        public DateRange ReportDateRange { get; set; } = new DateRange(DateTime.Now.Date.AddDays(-6).Date, DateTime.Now.Date);
        public string DefaultFilename
        {
            get
            {
                // The two dates are joined by a hyphen, and the billing region id follows "BR",
                // for example "_BR3".
                return $"LH_CustomerAccrual_{FromDate:yyyy-MM-dd}-{ToDate:yyyy-MM-dd}_BR{BillingRegionId}.csv";
            }
        }

    }
}
