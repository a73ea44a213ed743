// Stand-in for the LinenHub API's reports, computed from the stored events, devices and customers: a
// portal's audit log, unbilled pickups (invoice accrual), stock movement and a portal's stock
// reconciliation.
using Common.Contracts.Reports;
using Common.Contracts.Reports.AuditLog;
using Common.Contracts.Reports.CustomersInvoiceAccrualReport;
using Common.Contracts.Reports.Stock;
using Common.Contracts.Reports.StockMovement;
using Common.Core.Models;

namespace Backend;

public static class ApiReports
{
    public static void Map(RouteGroupBuilder api)
    {
        api.MapGet("/reports/auditlog", (HttpContext c, Store s) => Http.Run(s, () => AuditLog(s, Http.Query<AuditLogRequest>(c), c)));
        api.MapGet("/reports/customersinvoiceaccrual", (HttpContext c, Store s) => Http.Run(s, () => Accrual(s, Http.Query<CustomersInvoiceAccrualRequest>(c), c)));
        api.MapGet("/reports/stockmovement", (HttpContext c, Store s) => Http.Run(s, () => StockMovement(s, Http.Query<StockMovementRequest>(c), false, c)));
        api.MapGet("/reports/stockmovement/detailed", (HttpContext c, Store s) => Http.Run(s, () => StockMovement(s, Http.Query<StockMovementRequest>(c), true, c)));
        api.MapGet("/reports/stock", (HttpContext c, Store s) => Http.Run(s, () => StockRec(s, Http.Query<StockReportRequest>(c))));
    }

    static (DateTime From, DateTime To) Range(string? from, string? to, string fromName, string toName)
    {
        var start = Http.ParseDate(from, fromName);
        var end = Http.EndOf(Http.ParseDate(to, toName));
        Http.Check((end < start, toName, "The end date is before the start date"));
        return (start, end);
    }

    /// <summary>Product columns: Statindex to SKU. Row lists are indexed by Statindex.</summary>
    static ReportMeta Meta(Store s) => new() { Products = s.Products.OrderBy(p => p.Statindex).ToDictionary(p => p.Statindex, p => p.Sku) };

    static List<int> Sum(Store s, IEnumerable<Event> events)
    {
        var list = new int[s.Products.Select(p => p.Statindex).DefaultIfEmpty(-1).Max() + 1];
        foreach (var (index, quantity) in events.SelectMany(e => e.Counts).Where(c => c.Key >= 0 && c.Key < list.Length))
        {
            list[index] += quantity;
        }
        return list.ToList();
    }

    static string Severity(int level) => level switch { 1 => "Warning", 2 => "Info", _ => "Debug" };

    /// <summary>
    /// The portal's log: each event at the portal (type Customer, 8) and each change made to it through
    /// the API (type Portal, 7). LogSeverity keeps entries up to that level (1 warnings, 2 normal,
    /// 3 debug). Past PageLimit entries, NextPageURI gives the next page (the Offset query parameter).
    /// </summary>
    static AuditLogResponse AuditLog(Store s, AuditLogRequest r, HttpContext context)
    {
        var inRegion = Http.InRegion(context, s, r.RegionId);
        var device = ApiDevices.Device(s, r.PortalId);
        var (from, to) = Range(r.FromDate, r.ToDate, "FromDate", "ToDate");
        var site = s.Customers.FirstOrDefault(c => c.CustomerCode == device.Location);
        var entries = s.Events.Where(e => e.PortalId == device.Id).Select(e =>
            {
                var customer = s.Customers.FirstOrDefault(c => c.Id == e.CustomerId);
                var text = $"{e.Movement} of {e.Counts.Values.Sum()} items (event {e.Id}){(e.Enabled ? "" : ", disabled")}";
                return (e.TimeStamp, Code: 8, Level: e.Enabled ? 2 : 1, Customer: customer, Text: text);
            })
            .Concat(s.AuditEntries.Where(a => a.PortalId == device.Id).Select(a => (a.TimeStamp, Code: a.AuditCode, Level: a.Severity, Customer: site, Text: a.Description)))
            .Where(x => x.TimeStamp >= from && x.TimeStamp <= to
                && (r.CustomerId is null || x.Customer?.Id == r.CustomerId)
                && (r.AuditCode is null || x.Code == r.AuditCode)
                && (string.IsNullOrEmpty(r.Description) || Http.Contains(x.Text, r.Description))
                && inRegion(device.RegionId)
                && (r.BillingRegionId is null || x.Customer?.BillingRegionId == r.BillingRegionId)
                && (r.LogSeverity <= 0 || x.Level <= r.LogSeverity));
        var sorted = (r.SortAsc ? entries.OrderBy(x => x.TimeStamp) : entries.OrderByDescending(x => x.TimeStamp)).ToList();
        var offset = int.TryParse(context.Request.Query["Offset"], out var o) ? Math.Max(o, 0) : 0;
        var limit = r.PageLimit > 0 ? r.PageLimit : sorted.Count;
        var more = offset + limit < sorted.Count;
        return new AuditLogResponse
        {
            Data = sorted.Skip(offset).Take(limit).Select(x => new AuditLogResponse.AuditLogData
            {
                TimeStamp = x.TimeStamp,
                Severity = Severity(x.Level),
                CustomerName = x.Customer?.Company,
                BillingRegionId = x.Customer?.BillingRegionId ?? 0,
                Description = x.Text,
            }).ToList(),
            Metadata = new AuditLogMetadata
            {
                NextPageURI = more
                    ? $"{context.Request.Path}?{string.Join("&", context.Request.Query.Where(q => q.Key != "Offset").SelectMany(q => q.Value.Select(v => $"{q.Key}={Uri.EscapeDataString(v ?? "")}")))}&Offset={offset + limit}"
                    : null,
            },
        };
    }

    /// <summary>
    /// Pickups not yet billed (outside every approved pre-billing summary), per customer and product,
    /// for the customers of the billing region in the caller's regions (staff customers are not billed).
    /// </summary>
    static CustomersInvoiceAccrualResponse Accrual(Store s, CustomersInvoiceAccrualRequest r, HttpContext context)
    {
        var inRegion = Http.InRegion(context, s, null);
        var to = Http.EndOf(r.EndDate);
        Http.Check((to < r.StartDate, "EndDate", "The end date is before the start date"));
        var rows = new List<CustomersInvoiceAccrualResponse.AccrualData>();
        foreach (var customer in s.Customers.Where(c => !c.IsStaff && inRegion(c.RegionId) && (r.BillingRegionId is null || c.BillingRegionId == r.BillingRegionId)).OrderBy(c => c.CustomerCode))
        {
            var totals = Sum(s, s.Events.Where(e => e.Enabled && e.CustomerId == customer.Id && e.Movement == EventType.Pickup
                && e.TimeStamp >= r.StartDate && e.TimeStamp <= to && !ApiEvents.Billed(s, customer.Id, e.TimeStamp)));
            rows.AddRange(s.Products.OrderBy(p => p.Statindex).Where(p => totals[p.Statindex] != 0).Select(p => new CustomersInvoiceAccrualResponse.AccrualData
            {
                CustomerCode = customer.CustomerCode,
                CustomerName = customer.Company,
                BillingRegionName = s.BillingRegions.FirstOrDefault(b => b.Id == customer.BillingRegionId)?.Name,
                ProductSku = p.Sku,
                ProductDescription = p.Description,
                Quantity = totals[p.Statindex],
            }));
        }
        return new CustomersInvoiceAccrualResponse { Data = rows };
    }

    /// <summary>
    /// Pickups and returns per customer over the period; the detailed report splits them per customer
    /// and day.
    /// </summary>
    static StockMovementResponse StockMovement(Store s, StockMovementRequest r, bool detailed, HttpContext context)
    {
        var inRegion = Http.InRegion(context, s, r.RegionId);
        var (from, to) = Range(r.StartDate, r.EndDate, "StartDate", "EndDate");
        var events = s.Events.Where(e => e.Enabled && (e.Movement == EventType.Pickup || e.Movement == EventType.Return)
            && e.TimeStamp >= from && e.TimeStamp <= to
            && (r.CustomerId is null || e.CustomerId == r.CustomerId)
            && inRegion(e.RegionId)
            && (r.BillingRegionId is null || s.Customers.Any(c => c.Id == e.CustomerId && c.BillingRegionId == r.BillingRegionId)));
        var groups = events.GroupBy(e => (e.CustomerId, Day: detailed ? e.TimeStamp.Date : (DateTime?)null)).OrderBy(g => g.Key.Day).ThenBy(g => g.Key.CustomerId);
        return new StockMovementResponse
        {
            Meta = Meta(s),
            Data = groups.Select(g =>
            {
                var customer = s.Customers.FirstOrDefault(c => c.Id == g.Key.CustomerId);
                return new StockMovementResponse.StockMovementData
                {
                    Timestamp = g.Key.Day,
                    CustomerName = customer?.Company,
                    CustomerCode = customer?.CustomerCode,
                    BillingRegionId = customer?.BillingRegionId ?? 0,
                    PickupList = Sum(s, g.Where(e => e.Movement == EventType.Pickup)),
                    ReturnList = Sum(s, g.Where(e => e.Movement == EventType.Return)),
                };
            }).ToList(),
        };
    }

    /// <summary>
    /// The portal's inventory counts in the period, oldest first; each row after the first carries the
    /// pickups at the portal since the count before it.
    /// </summary>
    static StockReportResponse StockRec(Store s, StockReportRequest r)
    {
        var device = ApiDevices.Device(s, r.PortalId);
        var (from, to) = Range(r.StartDate, r.EndDate, "StartDate", "EndDate");
        var atPortal = s.Events.Where(e => e.Enabled && e.PortalId == device.Id).ToList();
        var counts = atPortal.Where(e => e.Movement == EventType.Inventory && e.TimeStamp >= from && e.TimeStamp <= to).OrderBy(e => e.TimeStamp).ToList();
        return new StockReportResponse
        {
            Meta = Meta(s),
            Data = counts.Select((count, i) => new StockReportResponse.StockRecData
            {
                OTimeStampCaption = count.TimeStamp.ToString("dd/MM/yyyy HH:mm"),
                InventoryList = Sum(s, [count]),
                PickupList = Sum(s, i == 0 ? [] : atPortal.Where(e => e.Movement == EventType.Pickup
                    && e.TimeStamp > counts[i - 1].TimeStamp && e.TimeStamp <= count.TimeStamp)),
            }).ToList(),
        };
    }
}
