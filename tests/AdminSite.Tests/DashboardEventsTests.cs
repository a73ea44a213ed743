/*
 * Renders the dashboard, the event list and detail, and the adjustments page, mostly reached by
 * route, and checks both what is displayed and the events saved to the Store. Texts are compared
 * after Squish collapses white space, so chart cards and table rows read as single lines such as
 * "Pickup Events -25% 3". Pick types into an autocomplete and clicks the matching option once the
 * popover shows it. SaveQueenSheets builds on Pick to add one adjustment line and save it. Region
 * changes and sign-ins made by a test affect what every later render in that test shows.
 */
using System.Globalization;
using AdminSite.Components;
using AdminSite.Components.Charts;
using AdminSite.Features.Dashboard;
using AdminSite.Services;
using AdminSite.Shared;
using AngleSharp.Dom;
using Common.Contracts.Customers;
using Common.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudExtensions;
using EventDetail = AdminSite.Features.Events.Detail;
using EventList = AdminSite.Features.Events.List;

namespace AdminSite.Tests;

public class DashboardEventsTests : AppTestContext
{
    /// <summary>
    /// Returns the whole text of the one chart whose text contains the title. This text includes
    /// the title, the percentage change and today's count.
    /// </summary>
    private static string Chart(IRenderedComponent<MainLayout> page, string title) =>
        page.FindAll(".chart-container").Single(c => c.TextContent.Contains(title)).TextContent;

    /// <summary>
    /// Unlike CustomersTests.Rows, this returns each row's text with white space collapsed rather
    /// than the row elements.
    /// </summary>
    private static List<string> Rows(IRenderedComponent<MainLayout> page) =>
        page.FindAll(".mud-table-body tr.mud-table-row").Select(r => r.TextContent.Squish()).ToList();

    private static void Pick(IRenderedComponent<MainLayout> page, IElement input, string search, string item)
    {
        input.Input(search);
        IElement? option = null;
        // First throws until a matching option appears, which makes WaitForAssertion retry. The
        // option found is captured for the click.
        page.WaitForAssertion(() => option = page.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Contains(item)), Wait);
        option!.Click();
    }

    /// <summary>Adds an adjustment line of queen sheets with the count and saves.</summary>
    private static void SaveQueenSheets(IRenderedComponent<MainLayout> page, string count)
    {
        Click(page, "+ Product Stat");
        // Waits for the new line's autocomplete to appear before typing into it.
        page.WaitForAssertion(() => page.Find(".mud-table .mud-autocomplete input"), Wait);
        Pick(page, page.Find(".mud-table .mud-autocomplete input"), "Queen", "Queen Sheet - QS-01");
        page.Find(".mud-table .mud-input-number-control input").Change(count);
        Click(page, "Save");
    }

    [Fact]
    public void DashboardShowsTodayAgainstYesterdayPortalsAndNewestEventsFirst()
    {
        // A soil drop-off this evening counts as a return.
        Store.Events.Add(new global::Backend.Event { Id = 500, Type = EventType.Soil, CustomerId = 1, PortalId = 1, RegionId = 1, TimeStamp = DateTime.Today.AddHours(18), Counts = { [0] = 3 } });
        var page = RenderInLayout<Dashboard>();
        page.WaitForAssertion(() => Assert.Contains("Harbour View Hub", page.Find(".mud-treeview").TextContent), Wait);

        // Today has 3 pickups and yesterday had 4, so -25%. Today has 4 returns, counting the soil
        // drop-off, and yesterday had 2, so 100%. That makes 7 events in all today against 6
        // yesterday, so 16.67%.
        Assert.Equal(("Pickup Events -25% 3", "Return Events 100% 4", "All Events 16.67% 7"),
            (Chart(page, "Pickup").Squish(), Chart(page, "Return").Squish(), Chart(page, "All Events").Squish()));
        // The newest event, at 18:00 today, heads the tree.
        Assert.StartsWith($"{DateTime.Today:dd/MM/yyyy} 18:00 Harbour View Hub - (HVH) Harbour View Hotel", page.Find(".mud-treeview-item-content").TextContent.Trim());
        var portals = page.FindAll(".mud-card").First(c => c.TextContent.Contains("Portal Status")).TextContent;
        Assert.Contains("Riverside Hub Last known status Door fault", portals.Squish());
        Assert.Contains("Parkland Hub", portals);

        // South Australia had no return yesterday: the rise from nothing still draws under a culture
        // whose infinity symbol is not the invariant one.
        page.InvokeAsync(() =>
        {
            // Set inside the call, the culture flows only to the region change it starts.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            return Get<IRegionService>().SetCurrentRegionAsync(2);
        });
        // Region 2 had 2 pickups yesterday and has 1 today, so -50%.
        page.WaitForAssertion(() => Assert.Equal("Pickup Events -50% 1", Chart(page, "Pickup").Squish()), Wait);
        Assert.Equal("Return Events ∞% 1", Chart(page, "Return").Squish());
        // The tree only holds events of the current region.
        Assert.DoesNotContain("Harbour View Hub", page.Find(".mud-treeview").TextContent);
    }

    [Fact]
    public void EventListIsNewestFirstAndSearchesByCustomerTypeAndDate()
    {
        var page = RenderInLayout<EventList>();
        page.WaitForAssertion(() => Assert.Equal(10, Rows(page).Count), Wait);
        // The first page holds ten of the 58 events.
        Assert.Contains("1-10 of 58", page.Find(".mud-table-pagination").TextContent);
        var newest = Store.Events.Where(e => e.Enabled).OrderByDescending(e => e.TimeStamp).Take(10).Select(e => e.TimeStamp.ToString());
        // Each row starts with the default text form of its timestamp, in the same order as the
        // ten newest enabled events.
        Assert.All(newest.Zip(Rows(page)), time => Assert.StartsWith(time.First, time.Second));

        var customers = page.FindComponent<MultiSelectAutoComplete<ListCustomersResponse>>();
        Pick(page, page.Find(".mud-autocomplete input"), "River", "Riverside Suites");
        page.WaitForAssertion(() => Assert.All(Rows(page), r => Assert.Contains("Riverside Suites", r)), Wait);
        Assert.Equal("Riverside Suites", page.Find(".mud-expand-panel .mud-chip").TextContent.Trim());
        // Picking a customer turns it into a chip and leaves the autocomplete text empty.
        Assert.Equal("", page.Find(".mud-autocomplete input").GetAttribute("value") ?? "");

        var types = page.FindComponent<MudSelectExtended<EventType>>();
        // Sets the type and date filters by raising their change callbacks directly instead of
        // using their popups.
        page.InvokeAsync(() => types.Instance.SelectedValuesChanged.InvokeAsync([EventType.Pickup]));
        var day = DateTime.Today.AddDays(-2);
        page.InvokeAsync(() => page.FindComponent<MudDateRangePicker>().Instance.DateRangeChanged.InvokeAsync(new DateRange(day, day)));
        // Only one Riverside pickup happened that day, at 10:15, which is 10.25 hours past
        // midnight.
        page.WaitForAssertion(() => Assert.Equal($"{day.AddHours(10.25)} Riverside Hub Riverside Suites Victoria Pickup", Assert.Single(Rows(page))), Wait);

        // Clearing the customers keeps the type and day filters, which leaves three pickups on
        // that day.
        page.InvokeAsync(() => customers.Instance.ValuesChanged.InvokeAsync([]));
        page.WaitForAssertion(() => Assert.Equal(3, Rows(page).Count), Wait);
        Assert.All(Rows(page), r => Assert.EndsWith("Pickup", r));
    }

    [Fact]
    public void EventDetailShowsTheEventCustomerDeviceAndProducts()
    {
        var page = RenderInLayout<EventDetail>(("Id", "8"));
        page.WaitForAssertion(() => Assert.Contains("Pillowcase", page.Markup), Wait);
        Assert.Equal("Harbour View Hotel", page.Find("h5").TextContent);
        // The event links to its device and its customer.
        Assert.Equal(["/devices/1", "/customers/1"], page.FindAll(".mud-simple-table a").Select(a => a.GetAttribute("href")));
        Assert.Contains("Pickup", page.Find(".mud-chip").TextContent);
        // Product rows read as code, name and count, in this order.
        Assert.Equal(["BT-01 Bath Towel 16", "HT-01 Hand Towel 10", "QS-01 Queen Sheet 12", "KS-01 King Sheet 14", "PC-01 Pillowcase 10"], Rows(page));

        var missing = RenderInLayout<EventDetail>(("Id", "999"));
        missing.WaitForAssertion(() => Assert.Contains("Event Doesn't Exist", missing.Markup), Wait);
    }

    [Fact]
    public void AllRegionsShowOnlyTheSignedInUsersRegions()
    {
        SignIn("viewer@example.com", "[1]", "read:dashboard", "read:customers");
        // With the viewer signed in, both the dashboard tree and the customer list are limited to
        // that user's regions.
        SendTokenOf("viewer@example.com");

        var page = RenderInLayout<Dashboard>();
        page.WaitForAssertion(() => Assert.Contains("Harbour View Hub", page.Find(".mud-treeview").TextContent), Wait);
        Assert.DoesNotContain("Parkland Hub", page.Find(".mud-treeview").TextContent);

        var customers = RenderInLayout<AdminSite.Features.Customers.List>();
        customers.WaitForAssertion(() => Assert.Equal(["Riverside Suites", "Harbour View Hotel"], CustomersTests.Names(customers)), Wait);
    }

    [Fact]
    public void AdjustmentIsSavedAsAnEventAtTheRoutesDateAndTime()
    {
        // Yesterday at 10:30. The route carries both date and time, and the page shows that moment
        // as the current adjustment.
        var at = DateTime.Today.AddDays(-1).AddHours(10.5);
        var page = RenderRoute($"/adjustments/1/{at:yyyy-MM-ddTHH:mm}");
        page.WaitForAssertion(() => Assert.Contains($"Current Adjustment {at}", page.Find(".mud-timeline").TextContent.Squish()), Wait);
        // The customer is preselected from the route's customer id.
        Assert.Equal("Harbour View Hotel", page.Find(".mud-autocomplete input").GetAttribute("value"));

        SaveQueenSheets(page, "-4");

        page.WaitForAssertion(() => Assert.Contains("Adjustment created successfully", page.Markup), Wait);
        var saved = Store.Events.Last();
        // Saved by the signed-in admin@example.com, user 2.
        Assert.Equal((EventType.Adjustment, 1, 1, at, 2), (saved.Type, saved.CustomerId, saved.RegionId, saved.TimeStamp, saved.UserId));
        // The queen sheet line is stored in Counts under key 2 with the count -4.
        Assert.Equal(-4, Assert.Single(saved.Counts, c => c.Key == 2).Value);
        page.WaitForAssertion(() => Assert.Contains("Queen Sheet - -4", page.Find(".mud-timeline").TextContent), Wait);
        // After the save, no product line is left in the table.
        Assert.Empty(page.FindAll(".mud-table .mud-autocomplete"));
    }

    [Fact]
    public void AdjustmentRejectsMissingOrZeroLinesAndBilledDates()
    {
        // The event count is kept so that the test can prove none of the refused saves stored
        // anything.
        var count = Store.Events.Count;
        var page = RenderRoute($"/adjustments/1/{DateTime.Today.AddDays(-1):yyyy-MM-dd}");
        page.WaitForAssertion(() => Assert.Contains("Current Adjustment", page.Markup), Wait);
        Click(page, "Save");
        page.WaitForAssertion(() => Assert.Contains("No items selected. Please add at least one item.", page.Markup), Wait);
        Click(page, "+ Product Stat");
        // A new line starts at 0. The checks fire one at a time in this order: no lines, then a
        // quantity that is not below zero, then a missing product.
        page.WaitForAssertion(() => Assert.Equal("0", page.Find(".mud-table .mud-input-number-control input").GetAttribute("value")), Wait);
        Click(page, "Save");
        page.WaitForAssertion(() => Assert.Contains("Item quantities must be less than zero.", page.Markup), Wait);
        page.Find(".mud-table .mud-input-number-control input").Change("-1");
        Click(page, "Save");
        page.WaitForAssertion(() => Assert.Contains("No product selected. Please select a product for each item.", page.Markup), Wait);
        Assert.Equal(count, Store.Events.Count);

        // The page follows a new route: an approved pre-billing summary covers a week ago.
        page.InvokeAsync(() => Get<NavigationManager>().NavigateTo($"/adjustments/1/{DateTime.Today.AddDays(-8):yyyy-MM-dd}"));
        page.WaitForAssertion(() => Assert.Contains("An approved pre-billing summary for the selected date already exists", page.Markup), Wait);
        // With a date eight days back, Save is disabled rather than refused after a click.
        Assert.True(page.FindAll("button").Single(b => b.TextContent.Trim() == "Save").HasAttribute("disabled"));
    }

    [Fact]
    public void AdjustmentIsSavedForTheCustomerDateAndTimePickedOverTheRoutes()
    {
        // The route says yesterday, but the customer, date (two days ago) and time (9:15) picked
        // on the page decide what is saved.
        var at = DateTime.Today.AddDays(-2).AddHours(9.25);
        var page = RenderRoute($"/adjustments/1/{DateTime.Today.AddDays(-1):yyyy-MM-dd}");
        page.WaitForAssertion(() => Assert.Contains("Current Adjustment", page.Markup), Wait);
        Pick(page, page.Find(".mud-autocomplete input"), "River", "Riverside Suites");
        page.InvokeAsync(() => page.FindComponent<MudDatePicker>().Instance.DateChanged.InvokeAsync(at.Date));
        page.InvokeAsync(() => page.FindComponent<MudTimePicker>().Instance.TimeChanged.InvokeAsync(at.TimeOfDay));
        page.WaitForAssertion(() => Assert.Contains($"Current Adjustment {at}", page.Find(".mud-timeline").TextContent.Squish()), Wait);

        SaveQueenSheets(page, "-2");

        page.WaitForAssertion(() => Assert.Contains("Adjustment created successfully", page.Markup), Wait);
        var saved = Store.Events.Last();
        // Customer 2 is Riverside Suites, the customer picked on the page.
        Assert.Equal((2, at), (saved.CustomerId, saved.TimeStamp));
    }
}

/// <summary>
/// Splitting with a null separator breaks on every white-space character, and RemoveEmptyEntries
/// drops the empty pieces between runs and at both ends. For example, " Pickup\n  Events " becomes
/// "Pickup Events".
/// </summary>
internal static class TextExtensions
{
    /// <summary>Text with runs of white space made single spaces.</summary>
    public static string Squish(this string text) => string.Join(' ', text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
}
