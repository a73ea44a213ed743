/*
 * Drives the pre-billing summary pages and the Elsa Studio workflow pages, checking the rendered
 * markup against the shared in-memory Store. Approving a summary, alone or in bulk, is expected to
 * record a workflow instance in Store.WorkflowInstances, linked through the summary's InstanceRef.
 * The tests therefore read instances and status codes under a lock after each action. The
 * definitions, instances and instance viewer pages read the same records back through the elsa/api
 * routes, reached in process by the client set up in the constructor. The seeded data holds six
 * summaries and one workflow instance, so counts are checked against those.
 */
using AdminSite.Features.PreBillingSummaries;
using AdminSite.Features.Workflows;
using AdminSite.Shared;
using AngleSharp.Dom;
using Common.Core.Models;
using Elsa.Studio.Backend;
using Elsa.Studio.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudExtensions;
using static AdminSite.Tests.PageActions;

namespace AdminSite.Tests;

public class BillingWorkflowsTests : AppTestContext
{
    public BillingWorkflowsTests()
    {
        // The workflow components read the Elsa stand-in in process, without the app's token handler.
        Services.AddRemoteBackend(_ => { }, o => o.Url = new Uri("http://localhost/elsa/api"));
        Services.AddHttpClient(ElsaBackendClient.HttpClientName).ConfigurePrimaryHttpMessageHandler(() => Backend.Server.CreateHandler());
    }

    private PreBillingSummaryStatus StatusOf(int id)
    {
        // Single fails if the summary was removed, so a test that deletes one must not read its
        // status afterwards.
        lock (Store) return Store.PreBillingSummaries.Single(p => p.Id == id).StatusCode;
    }

    /// <summary>
    /// Waits for the confirmation dialog, then clicks a button only inside it. A page button with
    /// the same text is never chosen instead.
    /// </summary>
    private static void Answer(IRenderedComponent<MainLayout> page, string text)
    {
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".mud-dialog")), Wait);
        page.FindAll(".mud-dialog button").First(b => b.TextContent.Trim() == text).Click();
    }

    private IRenderedComponent<MainLayout> List()
    {
        var page = RenderInLayout<List>();
        // A known customer name in the table body shows that the summaries and their customer
        // names have both loaded before rows are read.
        page.WaitForAssertion(() => Assert.Contains("Harbour View Hotel", page.Find(".mud-table-body").TextContent), Wait);
        return page;
    }

    private IRenderedComponent<MainLayout> Detail(int id)
    {
        var page = RenderInLayout<Detail>(("Id", id.ToString()));
        // The heading shows once the summary has rendered. An unknown id makes the wait time out.
        page.WaitForAssertion(() => Assert.Contains("Pre-Billing Summary Details for", page.Markup), Wait);
        return page;
    }

    [Fact]
    public void ListShowsTheStoredSummariesNewestFirstWithStatusChipsAndPages()
    {
        lock (Store)
        {
            var template = Store.PreBillingSummaries.Single(p => p.Id == 5);
            // Six copies of summary 5's status for customer 4, each dated a day before summary 5,
            // bring the total to 12.
            Store.PreBillingSummaries.AddRange(Enumerable.Range(100, 6).Select(id => new global::Backend.PreBillingSummary
            {
                Id = id, CustomerId = 4, StatusCode = template.StatusCode, StatementDate = template.StatementDate.AddDays(-1),
            }));
        }

        var page = List();
        Assert.Equal(10, Rows(page).Count);
        // Newest first, the first page shows 10 of the 12, starting with a Pending Harbour View
        // Hotel summary.
        Assert.Contains("1-10 of 12", page.Find(".mud-table-pagination").TextContent);
        Assert.Contains("Harbour View Hotel", Rows(page)[0]);
        Assert.Contains("Pending", Rows(page)[0]);
        Assert.Contains(Rows(page), r => r.Contains("Parkland Motel") && r.Contains("Void"));
        Assert.Contains(Rows(page), r => r.Contains("Harbour View Hotel") && r.Contains("Approved"));

        // Index 2 of the pager buttons is next. The second page's two rows are both expected to be
        // Coastal Retreat.
        page.FindAll(".mud-table-pagination-actions button")[2].Click();
        page.WaitForAssertion(() => Assert.Equal(2, Rows(page).Count), Wait);
        Assert.All(Rows(page), r => Assert.Contains("Coastal Retreat", r));
    }

    [Fact]
    public async Task AdvancedSearchFiltersByStatusCustomerDateAndEmptiness()
    {
        var page = List();

        var status = page.FindComponent<MudSelectExtended<PreBillingSummaryStatus>>();
        await page.InvokeAsync(() => status.Instance.SelectedValuesChanged.InvokeAsync([PreBillingSummaryStatus.Void]));
        // Choosing Void leaves only the Parkland Motel row. Clearing the choice brings back all
        // six seeded rows, so each later filter starts from the full list.
        page.WaitForAssertion(() => Assert.Contains("Parkland Motel", Assert.Single(Rows(page))), Wait);
        await page.InvokeAsync(() => status.Instance.SelectedValuesChanged.InvokeAsync([]));
        page.WaitForAssertion(() => Assert.Equal(6, Rows(page).Count), Wait);

        var customers = page.FindComponent<Components.MultiSelectAutoComplete<Common.Contracts.Customers.ListCustomersResponse>>();
        page.Find(".mud-autocomplete input").Input("Riverside");
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".mud-popover .mud-list-item")), Wait);
        // The customer filter is set by typing and clicking a suggestion, but cleared by invoking
        // ValuesChanged with an empty list.
        page.FindAll(".mud-popover .mud-list-item").First(i => i.TextContent.Contains("Riverside Suites")).Click();
        page.WaitForAssertion(() => Assert.Single(Rows(page)), Wait);
        Assert.Contains("Riverside Suites", Rows(page)[0]);
        await page.InvokeAsync(() => customers.Instance.ValuesChanged.InvokeAsync([]));
        page.WaitForAssertion(() => Assert.Equal(6, Rows(page).Count), Wait);

        var week = DateTime.Today.AddDays(-7);
        // A range from 7 to 5 days before today is expected to hold two summaries, Harbour View
        // Hotel and Coastal Retreat.
        await page.InvokeAsync(() => page.FindComponent<MudDateRangePicker>().Instance.DateRangeChanged.InvokeAsync(new DateRange(week, week.AddDays(2))));
        page.WaitForAssertion(() => Assert.Equal(2, Rows(page).Count), Wait);
        Assert.All(Rows(page), r => Assert.Matches("Harbour View Hotel|Coastal Retreat", r));

        // The switch narrows the result further while the date range stays set, leaving only
        // Coastal Retreat.
        page.Find(".mud-switch input").Change(true);
        page.WaitForAssertion(() => Assert.Single(Rows(page)), Wait);
        Assert.Contains("Coastal Retreat", Rows(page)[0]);
    }

    [Fact]
    public void BulkApproveStartsTheWorkflowAndApprovesTheSelection()
    {
        var page = List();
        var rows = page.FindAll(".mud-table-body tr.mud-table-row");
        // Ticking these two rows selects summaries 3 and 6, as the later status checks show.
        // Summary 2 stays unticked.
        foreach (var row in rows.Where(r => r.TextContent.Contains("Riverside Suites") || r.TextContent.Contains("Tropic Lodge")))
        {
            row.QuerySelector("input[type=checkbox]")!.Change(true);
        }

        Click(page, "Bulk actions");
        Click(page, "Approve");
        Answer(page, "Yes");

        page.WaitForAssertion(() => Assert.Contains("Pre-Billing Summaries Approved.", page.Markup), Wait);
        Assert.Equal(PreBillingSummaryStatus.Approved, StatusOf(3));
        Assert.Equal(PreBillingSummaryStatus.Approved, StatusOf(6));
        Assert.Equal(PreBillingSummaryStatus.Pending, StatusOf(2));
        lock (Store)
        {
            var run = Store.WorkflowInstances.Single(i => i.DefinitionId == "bulk-approve-invoice");
            // The bulk instance's input must list both ids. ToString lets them be sent as JSON
            // numbers or strings, and Order makes the check independent of selection order.
            Assert.Equal(["3", "6"], run.Input["invoiceIds"]!.AsArray().Select(x => x!.ToString()).Order());
        }
        page.WaitForAssertion(() => Assert.Contains(Rows(page), r => r.Contains("Tropic Lodge") && r.Contains("Approved")), Wait);
    }

    [Fact]
    public void BulkApproveAsksNothingWithoutASelectionAndChangesNothingOnNo()
    {
        var page = List();
        Click(page, "Bulk actions");
        Click(page, "Approve");
        // With nothing ticked, Approve opens no dialog. The check runs at once, without a wait.
        Assert.Empty(page.FindAll(".mud-dialog"));

        page.FindAll(".mud-table-body tr.mud-table-row").First(r => r.TextContent.Contains("Riverside Suites")).QuerySelector("input[type=checkbox]")!.Change(true);
        Click(page, "Bulk actions");
        Click(page, "Approve");
        Answer(page, "No");

        Assert.Equal(PreBillingSummaryStatus.Pending, StatusOf(3));
        // Answering No leaves summary 3 Pending and the Store with only its seeded instance.
        lock (Store) Assert.Single(Store.WorkflowInstances);
    }

    [Fact]
    public void BulkApproveThatFailsShowsTheError()
    {
        var page = List();
        page.FindAll(".mud-table-body tr.mud-table-row").First(r => r.TextContent.Contains("Riverside Suites")).QuerySelector("input[type=checkbox]")!.Change(true);
        // The summary is removed after it is ticked but before approval. The test expects the bulk
        // approval to fail and the page to report it.
        lock (Store) Store.PreBillingSummaries.RemoveAll(p => p.Id == 3);

        Click(page, "Bulk actions");
        Click(page, "Approve");
        Answer(page, "Yes");

        page.WaitForAssertion(() => Assert.Contains("Failed to Approve Pre-Billing Summaries.", page.Markup), Wait);
    }

    [Fact]
    public void DetailShowsTheCustomerLineItemsAndEvents()
    {
        var page = Detail(2);

        Assert.Contains("Harbour View Hotel (HVH)", page.Markup);
        var items = page.FindAll(".mud-table-body tr").Select(r => r.TextContent).ToList();
        Assert.Equal(5, items.Count);
        // Summary 2 has five line items, one of them BT-01 Bath Towel showing 89.
        Assert.Contains(items, i => i.Contains("BT-01") && i.Contains("Bath Towel") && i.Contains("89"));
        Assert.NotEmpty(page.FindAll(".mud-treeview-item"));
        Assert.Contains("Make Adjustments", page.Markup);
        // Summary 2 has no instance yet, so no workflow instance section shows. Only the main
        // content is searched, so navigation text is not matched.
        Assert.DoesNotContain("Workflow Instance", page.Find(".mud-main-content").TextContent);
    }

    [Fact]
    public void MakeAdjustmentsOpensTheAdjustmentsPageForTheSummarysCustomerAndStartDate()
    {
        // The link is followed through RenderRoute. The adjustments page is expected to preselect
        // Harbour View Hotel and a start date 6 days before today, shown in the culture's short
        // date format ("d").
        var link = Detail(2).FindAll("a").Single(a => a.TextContent.Trim() == "Make Adjustments").GetAttribute("href")!;

        var page = RenderRoute(link);
        page.WaitForAssertion(() => Assert.Equal("Harbour View Hotel", page.Find(".mud-autocomplete input").GetAttribute("value")), Wait);
        Assert.Equal(DateTime.Today.AddDays(-6).ToString("d"), page.Find(".mud-picker input").GetAttribute("value"));
    }

    [Fact]
    public void ApprovingOnTheDetailRecordsAWorkflowInstanceThatTheInstancePagesShow()
    {
        var page = Detail(2);
        Click(page, "Approve");
        Answer(page, "Yes");

        page.WaitForAssertion(() => Assert.Contains("Pre-Billing Summary Approved.", page.Markup), Wait);
        Assert.Equal(PreBillingSummaryStatus.Approved, StatusOf(2));
        string instanceId;
        lock (Store)
        {
            // The instance is found by definition id and by the invoiceId in its input. It must
            // match summary 2's InstanceRef, which Record sets by comparing ids as strings.
            var run = Store.WorkflowInstances.Single(i => i.DefinitionId == "approve-invoice" && i.Input["invoiceId"]!.ToString() == "2");
            instanceId = run.Id;
            Assert.Equal(instanceId, Store.PreBillingSummaries.Single(p => p.Id == 2).InstanceRef);
        }
        // Once approved, the Approve button disappears from the same page.
        page.WaitForAssertion(() => Assert.DoesNotContain(page.FindAll("button"), b => b.TextContent.Trim() == "Approve"), Wait);

        var reloaded = Detail(2);
        Assert.Contains("INV-1002", reloaded.Markup);
        // A fresh detail shows INV-1002 and links to the instance's route.
        Assert.Contains($"/workflow-instances/{instanceId}", reloaded.Markup);

        var instances = RenderInLayout<Instances>();
        // The instances route orders by CreatedAt, newest first, so the new run is the first row.
        // Clicking that row navigates to its route.
        instances.WaitForAssertion(() => Assert.Contains(instanceId, Rows(instances)[0]), Wait);
        Assert.Contains("Approve Invoice", Rows(instances)[0]);
        Assert.Contains("Finished", Rows(instances)[0]);
        instances.FindAll(".mud-table-body tr.mud-table-row")[0].Click();
        instances.WaitForAssertion(() => Assert.EndsWith($"/workflow-instances/{instanceId}", Get<NavigationManager>().Uri), Wait);

        var viewer = RenderInLayout<InstanceViewer>(("InstanceId", instanceId));
        viewer.WaitForAssertion(() => Assert.Contains("approve-invoice", viewer.Markup), Wait);
        Assert.Contains("Finished", viewer.Markup);
        // The input JSON may appear HTML-encoded in the markup or with plain quotes, so the
        // pattern accepts either.
        Assert.Matches("&quot;invoiceId&quot;: &quot;2&quot;|\"invoiceId\": \"2\"", viewer.Markup);
    }

    [Fact]
    public void VoidOnTheDetailKeepsTheStatus()
    {
        var page = Detail(3);
        // Void sits in the main content's menu, so the menu button is opened first.
        page.Find(".mud-main-content .mud-menu button").Click();
        Click(page, "Void");
        Answer(page, "Yes");

        page.WaitForAssertion(() => Assert.Equal(PreBillingSummaryStatus.Void, StatusOf(3)), Wait);
        page.WaitForAssertion(() => Assert.DoesNotContain(page.FindAll("button"), b => b.TextContent.Trim() == "Approve"), Wait);
        // Voiding changes the status without recording a workflow instance, so only the seeded one
        // remains.
        lock (Store) Assert.Single(Store.WorkflowInstances);
    }

    [Fact]
    public void DetailApprovalAnsweredNoChangesNothing()
    {
        var page = Detail(2);
        Click(page, "Approve");
        Answer(page, "No");

        Assert.Equal(PreBillingSummaryStatus.Pending, StatusOf(2));
        lock (Store) Assert.Single(Store.WorkflowInstances);
        Assert.Contains(page.FindAll("button"), b => b.TextContent.Trim() == "Approve");
    }

    [Fact]
    public void DetailApprovalAndVoidThatFailShowTheError()
    {
        var page = Detail(2);
        // Removing summary 2 after its page has loaded is expected to make the approval fail.
        lock (Store) Store.PreBillingSummaries.RemoveAll(p => p.Id == 2);
        Click(page, "Approve");
        Answer(page, "Yes");
        page.WaitForAssertion(() => Assert.Contains("Failed to Approve Pre-Billing Summary.", page.Markup), Wait);

        var voided = Detail(3);
        lock (Store) Store.PreBillingSummaries.RemoveAll(p => p.Id == 3);
        voided.Find(".mud-main-content .mud-menu button").Click();
        Click(voided, "Void");
        Answer(voided, "Yes");
        // A failed void is expected to show the same Failed to Approve message as a failed
        // approval.
        voided.WaitForAssertion(() => Assert.Contains("Failed to Approve Pre-Billing Summary.", voided.Markup), Wait);
    }

    [Fact]
    public void ViewerSeesNoApproveOrVoid()
    {
        // Signs in with read:prebillingsummaries and "[1]", so the page offers neither the Approve
        // button nor the menu holding Void.
        SignIn("viewer@example.com", "[1]", "read:prebillingsummaries");
        var page = Detail(2);

        Assert.DoesNotContain(page.FindAll("button"), b => b.TextContent.Trim() == "Approve");
        Assert.Empty(page.FindAll(".mud-main-content .mud-menu"));
    }

    [Fact]
    public void DefinitionsListOpensADefinitionWhosePageShowsIt()
    {
        var list = RenderInLayout<Definitions>();
        list.WaitForAssertion(() => Assert.Equal(2, Rows(list).Count), Wait);
        // The two seeded definitions are listed, the second being Bulk Approve Invoices.
        Assert.Contains("Bulk Approve Invoices", Rows(list)[1]);

        list.FindAll(".mud-table-body tr.mud-table-row")[0].Click();
        list.WaitForAssertion(() => Assert.EndsWith("/workflow-definitions/approve-invoice", Get<NavigationManager>().Uri), Wait);

        // The editor loads approve-invoice by its definition id and must show its name, version 1
        // and the activity Mark summary approved.
        var editor = RenderInLayout<DefinitionEditor>(("DefinitionId", "approve-invoice"));
        editor.WaitForAssertion(() => Assert.Contains("Approve Invoice", editor.Markup), Wait);
        Assert.Contains("Version 1", editor.Markup);
        Assert.Contains("Mark summary approved", editor.Markup);
    }
}
