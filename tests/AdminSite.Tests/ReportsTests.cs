/*
 * Runs each tab of the Reports Details page through the full layout and checks both the table it
 * draws and the file it saves. Saving goes through the downloadFile function of a JavaScript
 * module, which the constructor fakes so every call is recorded with its file name, bytes and
 * content type. Downloaded turns the single recorded call into one string for a regex match.
 * Choosing billing regions and customers, clicking buttons and reading rows use helpers imported
 * from CustomersTests. Region changes go through IRegionService, and the tests check that portals,
 * billing regions and results follow the new region.
 */
using System.Text;
using AdminSite.Components;
using AdminSite.Features.Reports;
using AdminSite.Services;
using AdminSite.Shared;
using AngleSharp.Dom;
using Bunit.JSInterop.InvocationHandlers.Implementation;
using MudBlazor;
using static AdminSite.Tests.CustomersTests;

namespace AdminSite.Tests;

public class ReportsTests : AppTestContext
{
    private readonly BunitJSModuleInterop _download;

    public ReportsTests()
    {
        // xUnit builds a new instance for each test, so every test gets its own module setup and
        // starts with no recorded invocations.
        _download = JSInterop.SetupModule("./_content/Packages/downloadFile.js");
        // downloadFile answers true for any arguments, so the page treats every save as done.
        _download.Setup<bool>("downloadFile", _ => true).SetResult(true);
    }

    [Fact]
    public void StockReconciliationRunsForTheChosenPortalAndSavesTheCsv()
    {
        var page = Reports("Stock Reconciliation");
        // Waiting for the portal list means the report has a portal to run for when Run Report is
        // clicked.
        page.WaitForAssertion(() => Assert.Contains("Harbour View Hub", page.Find(".mud-tabs-panels").TextContent), Wait);
        Click(page, "Run Report");
        page.WaitForAssertion(() => Assert.Equal(7, Rows(page).Count), Wait);
        Assert.Contains("Inventory", Rows(page)[0].TextContent);
        Assert.Contains("Discrepancy", Rows(page)[1].TextContent);
        // The header holds Date and Type and then one column per product code.
        Assert.Equal(["Date", "Type", "BT-01", "HT-01", "QS-01", "KS-01", "PC-01", "BM-01"], page.FindAll("thead th").Select(h => h.TextContent.Trim()));

        Click(page, "Save CSV");
        // The pattern has no content type after the file name, so it only matches a file saved
        // with the default application/octet-stream type.
        Assert.Matches(@"^RALS_Stock_Reconciliation_R_P1_.*\.csv Date,Type,BT-01", Downloaded(page));
    }

    [Fact]
    public void StockMovementRunsWithTheChosenBillingRegionCustomerAndMode()
    {
        var page = Reports("Stock Movement");
        Click(page, "Run Report");
        page.WaitForAssertion(() => Assert.Equal(5, Rows(page).Count), Wait);

        // Albury narrows the results to one customer; Melbourne, the Harbour View Hotel customer
        // and the switch then give seven rows, all for that customer, and a file name ending in
        // _Detail.
        Choose(page, "Billing Region", "Albury");
        Click(page, "Run Report");
        page.WaitForAssertion(() => Assert.Equal(["Riverside Suites"], Names(page)), Wait);

        Choose(page, "Billing Region", "Melbourne");
        ChooseCustomer(page, "Harbour", "Harbour View Hotel");
        page.InvokeAsync(() => page.Find(".mud-switch input").Change(true));
        Click(page, "Run Report");
        page.WaitForAssertion(() => Assert.Equal(7, Rows(page).Count), Wait);
        Assert.All(Rows(page), r => Assert.Contains("Harbour View Hotel", r.TextContent));

        Click(page, "Save Report");
        Assert.Matches(@"^LH_Stock_Movement_R-1_C1_.*_Detail\.csv Date,Name,Billing Region Id,Code,Type,BT-01", Downloaded(page));
    }

    [Fact]
    public void AuditLogRunsForThePortalOfTheRegionAndSavesTheCsv()
    {
        var page = Reports("Audit Log");
        // The first portals are in before the region changes, so they can't land over the new ones.
        page.WaitForAssertion(() => Assert.Contains("Harbour View Hub", page.Find(".mud-tabs-panels").TextContent), Wait);
        ChooseCustomer(page, "Trop", "Tropic Lodge");
        // Switching to region 2 must replace the portals with that region's, such as Parkland Hub;
        // the report then runs for Parkland Motel only and is saved under R2_P3.
        page.InvokeAsync(() => Get<IRegionService>().SetCurrentRegionAsync(2));
        page.WaitForAssertion(() => Assert.Contains("Parkland Hub", page.Find(".mud-tabs-panels").TextContent), Wait);
        ChooseCustomer(page, "Park", "Parkland Motel");
        Click(page, "Run Report");
        page.WaitForAssertion(() => Assert.NotEmpty(Rows(page)), Wait);
        Assert.All(Rows(page), r => Assert.Contains("Parkland Motel", r.TextContent));

        Click(page, "Save CSV");
        Assert.Matches(@"^RALS_AuditLog_R2_P3_.*\.csv Date,Time,Level,Customer,Billing Region Id,Description", Downloaded(page));
    }

    [Fact]
    public void CustomerAccrualSavesTheChosenBillingRegionsCsvOrSaysThereIsNoData()
    {
        var page = Reports("Customer Accrual");
        Choose(page, "Billing Region", "Adelaide");
        Click(page, "Save Report");
        var download = Downloaded(page);
        // Adelaide is saved under BR3 with type text/csv, and every line after the header must
        // carry Adelaide as a field.
        Assert.Matches(@"_BR3\.csv text/csv Customer Code,", download);
        // Trim removes the trailing newline so no empty last line is checked, and Skip(1) drops
        // the header.
        var lines = download.Trim().Split('\n').Skip(1).ToList();
        Assert.NotEmpty(lines);
        Assert.All(lines, l => Assert.Contains(",Adelaide,", l));

        var past = DateTime.Today.AddYears(-1);
        // The date range is set by raising the picker's DateRangeChanged directly, here to a
        // one-day range a year back that has no data.
        page.InvokeAsync(() => page.FindComponent<MudDateRangePicker>().Instance.DateRangeChanged.InvokeAsync(new DateRange(past, past.AddDays(1))));
        Click(page, "Save Report");
        page.WaitForAssertion(() => Assert.Contains("No data found", page.Markup), Wait);
    }

    [Fact]
    public void BillingRegionFieldShowsTheChosenBillingRegionAfterTheRegionChanges()
    {
        var page = Reports("Stock Movement");
        // Cairns is chosen before the region change, so the test can see whether the choice
        // survives the billing region list reloading.
        Choose(page, "Billing Region", "Cairns");

        page.InvokeAsync(() => Get<IRegionService>().SetCurrentRegionAsync(1));
        // Region 1 has three billing regions; waiting for that count makes sure the reload is
        // finished before the field is read.
        page.WaitForAssertion(() => Assert.Equal(3, page.FindComponent<BillingRegionSelectionComponent>().Instance.BillingRegions.Count), Wait);
        page.WaitForAssertion(() =>
        {
            // The field shows its text box, or, in its place, the chosen item as the list draws it.
            var input = Input(page, "Billing Region");
            Assert.Equal("Cairns", input.GetAttribute("type") == "text" ? input.GetAttribute("value") : input.NextElementSibling!.TextContent.Trim());
        }, Wait);
    }

    private IRenderedComponent<MainLayout> Reports(string tab)
    {
        // Waits for the tab to be drawn, clicks it and waits until it is the active one, so
        // callers always start on a loaded tab.
        var page = RenderInLayout<Details>();
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".mud-tab"), t => t.TextContent.Trim() == tab), Wait);
        page.InvokeAsync(() => page.FindAll(".mud-tab").First(t => t.TextContent.Trim() == tab).Click());
        page.WaitForAssertion(() => Assert.Equal(tab, page.Find(".mud-tab-active").TextContent.Trim()), Wait);
        return page;
    }

    /// <summary>The saved file as "name [content type ]text"; the default content type is left out.</summary>
    private string Downloaded(IRenderedComponent<MainLayout> page)
    {
        // Exactly one save is expected per test; a second downloadFile call would make Single
        // fail.
        page.WaitForAssertion(() => Assert.Single(_download.Invocations["downloadFile"]), Wait);
        var arguments = _download.Invocations["downloadFile"].Single().Arguments;
        // The arguments are file name, content bytes and content type, and the default
        // octet-stream type is dropped so patterns can leave it out.
        var type = (string)arguments[2]! == "application/octet-stream" ? "" : arguments[2] + " ";
        // A leading byte order mark is removed so the text starts at the header; for example, a
        // file a.csv of type text/csv reads "a.csv text/csv Customer Code,...".
        return $"{arguments[0]} {type}{Encoding.UTF8.GetString((byte[])arguments[1]!).TrimStart('\uFEFF')}";
    }

    /// <summary>
    /// Types search into the customer autocomplete, picks the item with that text, then waits until
    /// the open list is gone so it cannot catch later clicks.
    /// </summary>
    private static void ChooseCustomer(IRenderedComponent<MainLayout> page, string search, string item)
    {
        page.WaitForAssertion(() => Assert.NotNull(page.Find(".mud-autocomplete input")), Wait);
        page.InvokeAsync(() => page.Find(".mud-autocomplete input").Input(search));
        PickItem(page, item);
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".mud-popover-open .mud-list-item")), Wait);
    }
}
