// Stand-in for the LinenHub API's event side: event lists and details, stock adjustments (stored as
// events), the dashboard's figures and pre-billing summaries.
using System.Text.Json;
using Common.Contracts.Adjustments;
using Common.Contracts.Dashboard;
using Common.Contracts.Events;
using Common.Contracts.PreBillingSummaries;
using Common.Core.Models;

namespace Backend;

public static class ApiEvents
{
    public static void Map(RouteGroupBuilder api)
    {
        api.MapGet("/events", (HttpContext c, Store s) => Http.Run(s, () => List(s, Http.Query<ListEventSummaryRequest>(c), c)));
        api.MapGet("/events/{id}", (HttpContext c, Store s) => Http.Run(s, () => Get(s, Http.Query<GetEventRequest>(c))));
        api.MapPost("/adjustments", (CreateAdjustmentRequest r, Store s) => Http.Run(s, () => CreateAdjustment(s, r)));
        api.MapGet("/dashboard", (HttpContext c, Store s) => Http.Run(s, () => Dashboard(s, Http.Query<GetDashboardRequest>(c))));

        api.MapGet("/prebillingsummaries", (HttpContext c, Store s) => Http.Run(s, () => ListSummaries(s, Http.Query<ListPreBillingSummariesRequest>(c), c)));
        api.MapGet("/prebillingsummaries/{id}", (HttpContext c, Store s) => Http.Run(s, () => GetSummary(s, Http.Query<GetPreBillingSummaryRequest>(c))));
        api.MapPatch("/prebillingsummaries/{id}", (HttpContext c, PatchPreBillingSummaryRequest r, Store s) => Http.Run(s, () => PatchSummary(s, Http.Route(r, c))));
        api.MapPost("/prebillingsummaries/bulkapprove", (BulkApprovePreBillingSummaryRequest r, Store s) => Http.Run(s, () => BulkApprove(s, r)));
    }

    /// <summary>Event counts keyed by product name (products are matched by Statindex).</summary>
    static Dictionary<string, int> Named(Store s, Dictionary<int, int> counts) => counts.ToDictionary(
        c => s.Products.FirstOrDefault(p => p.Statindex == c.Key)?.Description ?? $"Product {c.Key}",
        c => c.Value);

    static ListEventSummaryResponse Summary(Store s, Event e)
    {
        var customer = s.Customers.FirstOrDefault(c => c.Id == e.CustomerId);
        return new ListEventSummaryResponse
        {
            Id = e.Id,
            TimeStamp = e.TimeStamp,
            EventType = e.Type,
            DeviceName = s.Devices.FirstOrDefault(d => d.Id == e.PortalId)?.Name ?? (e.Type == EventType.Adjustment ? "Manual adjustment" : ""),
            CustomerName = customer?.Company ?? "",
            CustomerCode = customer?.CustomerCode,
            RegionName = s.Regions.FirstOrDefault(r => r.Id == e.RegionId)?.Name ?? "",
            DateTimeCaption = e.TimeStamp.ToString("dd/MM/yyyy HH:mm"),
            EventSummary = Named(s, e.Counts),
        };
    }

    /// <summary>
    /// Event types match by movement, so Pickup also finds GoodRead events and so on. Newest first
    /// unless a sort is asked for.
    /// </summary>
    static PagedResponse<ListEventSummaryResponse> List(Store s, ListEventSummaryRequest r, HttpContext context)
    {
        var inRegion = Http.InRegion(context, s, r.RegionId);
        var kinds = r.EventTypes?.Select(t => Event.Kind((EventType)t)).ToHashSet();
        var rows = s.Events.Where(e =>
            (r.CustomerId is null || e.CustomerId == r.CustomerId)
            && (r.CustomerIds is not { Count: > 0 } || r.CustomerIds.Contains(e.CustomerId))
            && (r.StartDate is null || e.TimeStamp >= r.StartDate)
            && (r.EndDate is null || e.TimeStamp <= Http.EndOf(r.EndDate.Value))
            && (r.Enabled is null || e.Enabled == r.Enabled)
            && (kinds is not { Count: > 0 } || kinds.Contains(e.Movement))
            && (r.PortalId is null || e.PortalId == r.PortalId)
            && inRegion(e.RegionId));
        return Http.Page(rows.Select(e => Summary(s, e)), r.SortBy, r.SortBy is null || r.SortDescending, e => e.TimeStamp, r.PageNumber, r.PageSize);
    }

    static GetEventResponse Get(Store s, GetEventRequest r)
    {
        var e = s.Events.FirstOrDefault(x => x.Id == r.Id) ?? throw ApiError.NotFound("Event", r.Id);
        return new GetEventResponse
        {
            Id = e.Id,
            EventType = e.Type,
            TimeStamp = e.TimeStamp,
            CustomerId = e.CustomerId,
            RegionId = e.RegionId,
            PortalId = e.PortalId,
            Counts = new Dictionary<int, int>(e.Counts),
        };
    }

    /// <summary>Approved pre-billing summaries of the customer whose period holds the time.</summary>
    public static bool Billed(Store s, int customerId, DateTime time) => s.PreBillingSummaries.Any(p =>
        p.CustomerId == customerId && p.StatusCode == PreBillingSummaryStatus.Approved && p.StartDate <= time && time <= Http.EndOf(p.EndDate));

    /// <summary>
    /// Stores the adjustment as an event of the customer (its region is the customer's). ProductStats
    /// is keyed by product Statindex, as the adjustment page sends it.
    /// </summary>
    static CreateAdjustmentResponse CreateAdjustment(Store s, CreateAdjustmentRequest r)
    {
        var customer = ApiCustomers.Customer(s, r.CustomerId);
        Http.Check(
            (r.TypeCode != EventType.Adjustment, "TypeCode", "Only adjustment events can be created"),
            (r.TimeStamp > Http.Now, "TimeStamp", "The adjustment cannot be in the future"),
            (r.ProductStats.Count == 0, "ProductStats", "At least one product is required"),
            (r.ProductStats.Keys.Any(k => s.Products.All(p => p.Statindex != k)), "ProductStats", "Unknown product"),
            (r.ProductStats.Values.Any(v => v == 0), "ProductStats", "Quantities cannot be zero"),
            (Billed(s, customer.Id, r.TimeStamp), "TimeStamp", "An approved pre-billing summary covers this date"));
        var e = new Event
        {
            Id = s.NextId(s.Events, x => x.Id),
            Type = EventType.Adjustment,
            CustomerId = customer.Id,
            RegionId = customer.RegionId,
            UserId = r.UserId,
            TimeStamp = r.TimeStamp,
            Counts = new Dictionary<int, int>(r.ProductStats),
        };
        s.Events.Add(e);
        return new CreateAdjustmentResponse { Id = e.Id };
    }

    /// <summary>
    /// Pickup and return events per day over the last 7 days (today first, as the charts read them)
    /// and the status of every portal reporting one, for the given regions.
    /// </summary>
    static GetDashboardResponse Dashboard(Store s, GetDashboardRequest r)
    {
        var first = Http.Now.Date.AddDays(-6);
        var recent = s.Events.Where(e => e.Enabled && r.RegionIds.Contains(e.RegionId) && e.TimeStamp >= first).ToList();
        int[] PerDay(EventType kind) => Enumerable.Range(0, 7)
            .Select(day => recent.Count(e => e.Movement == kind && e.TimeStamp.Date == Http.Now.Date.AddDays(-day))).ToArray();
        return new GetDashboardResponse
        {
            Last7DaysPickupEvents = PerDay(EventType.Pickup),
            Last7DaysDropoffEvents = PerDay(EventType.Return),
            PortalStatuses = s.Devices.Where(d => r.RegionIds.Contains(d.RegionId) && d.StatusData is not null).Select(d => new PortalDetails
            {
                PortalId = d.Id,
                PortalName = d.Name,
                Status = JsonSerializer.Deserialize<PortalStatus>(d.StatusData!),
            }).ToList(),
        };
    }

    static PreBillingSummary PreBillingSummary(Store s, int id) =>
        s.PreBillingSummaries.FirstOrDefault(x => x.Id == id) ?? throw ApiError.NotFound("Pre-billing summary", id);

    static PagedResponse<ListPreBillingSummariesResponse> ListSummaries(Store s, ListPreBillingSummariesRequest r, HttpContext context)
    {
        var inRegion = Http.InRegion(context, s, r.RegionId);
        var rows = s.PreBillingSummaries.Where(p =>
        {
            var customer = s.Customers.FirstOrDefault(c => c.Id == p.CustomerId);
            return (r.CustomerId is null || p.CustomerId == r.CustomerId)
                && (r.CustomerIds is not { Count: > 0 } || r.CustomerIds.Contains(p.CustomerId))
                && (r.CheckForThisStartDate is null || Http.EndOf(p.EndDate) >= r.CheckForThisStartDate)
                && (r.CheckForThisEndDate is null || p.StartDate <= Http.EndOf(r.CheckForThisEndDate.Value))
                && (r.StatusCode is null || p.StatusCode == r.StatusCode)
                && (r.StatusCodes is not { Count: > 0 } || r.StatusCodes.Contains(p.StatusCode))
                && (r.IsEmpty is null || p.LineItems.All(l => l.Quantity == 0) == r.IsEmpty)
                && (r.FilterStartDate is null || p.StatementDate >= r.FilterStartDate.Value.Date)
                && (r.FilterEndDate is null || p.StatementDate <= Http.EndOf(r.FilterEndDate.Value))
                && inRegion(customer?.RegionId);
        });
        return Http.Page(rows.Select(p =>
        {
            var customer = s.Customers.FirstOrDefault(c => c.Id == p.CustomerId);
            return new ListPreBillingSummariesResponse
            {
                Id = p.Id,
                CustomerName = customer?.Company,
                CustomerCode = customer?.CustomerCode,
                StatementDate = p.StatementDate,
                StatusCode = p.StatusCode,
                BillingRegionName = s.BillingRegions.FirstOrDefault(b => b.Id == customer?.BillingRegionId)?.Name,
            };
        }), null, true, p => p.StatementDate, r.PageNumber, r.PageSize);
    }

    static GetPreBillingSummaryResponse GetSummary(Store s, GetPreBillingSummaryRequest r)
    {
        var p = PreBillingSummary(s, r.Id);
        return new GetPreBillingSummaryResponse
        {
            Details = new PreBillingSummaryDetails { LineItems = p.LineItems.ToList() },
            StatusCode = p.StatusCode,
            InvoiceNumber = p.InvoiceNumber,
            StartDate = p.StartDate,
            EndDate = p.EndDate,
            CustomerId = p.CustomerId,
            InstanceRef = p.InstanceRef,
        };
    }

    /// <summary>An approved summary gets the next invoice number if it has none.</summary>
    static void SetStatus(Store s, PreBillingSummary p, PreBillingSummaryStatus status)
    {
        p.StatusCode = status;
        if (status == PreBillingSummaryStatus.Approved && p.InvoiceNumber is null)
        {
            var last = s.PreBillingSummaries.Select(x => int.TryParse(x.InvoiceNumber?.Replace("INV-", ""), out var n) ? n : 1000).DefaultIfEmpty(1000).Max();
            p.InvoiceNumber = $"INV-{last + 1}";
        }
    }

    static PatchPreBillingSummaryResponse PatchSummary(Store s, PatchPreBillingSummaryRequest r)
    {
        var p = PreBillingSummary(s, r.Id);
        Http.Check((!Enum.IsDefined(r.StatusCode), "StatusCode", "Unknown status"));
        SetStatus(s, p, r.StatusCode);
        return new PatchPreBillingSummaryResponse { Id = p.Id };
    }

    static BulkApprovePreBillingSummaryResponse BulkApprove(Store s, BulkApprovePreBillingSummaryRequest r)
    {
        Http.Check((r.Ids.Count == 0, "Ids", "At least one id is required"));
        var summaries = r.Ids.Distinct().Select(id => PreBillingSummary(s, id)).ToList();
        foreach (var p in summaries) SetStatus(s, p, PreBillingSummaryStatus.Approved);
        return new BulkApprovePreBillingSummaryResponse { Ids = summaries.Select(p => p.Id).ToList() };
    }
}
