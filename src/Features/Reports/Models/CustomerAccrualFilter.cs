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
                // This format puts colons in the file name, which some file systems reject, and it
                // keeps the time of day, unlike the other reports.
                return $"LH_CustomerAccrual_{FromDate:yyyy-MM-ddTHH:mm:ss}-{ToDate:yyyy-MM-ddTHH:mm:ss}_BR{BillingRegionId}.csv";
            }
        }

    }
}
