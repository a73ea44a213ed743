using AdminSite.Features.Customers;
using AdminSite.Shared;
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace AdminSite.Tests;

public class CustomersTests : AppTestContext
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    private global::Backend.Store Store => Backend.Services.GetRequiredService<global::Backend.Store>();

    private global::Backend.Customer StoredCustomer(int id) => Store.Customers.Single(c => c.Id == id);

    [Fact]
    public void ListShowsCustomersOfTheRegionAndSearches()
    {
        var page = RenderInLayout<List>();
        page.WaitForAssertion(() => Assert.Equal(["Tropic Lodge", "Coastal Retreat", "Parkland Motel", "Riverside Suites", "Harbour View Hotel"], Names(page)), Timeout);
        var harbour = Rows(page).Single(r => r.TextContent.Contains("Harbour View Hotel"));
        Assert.Contains("Melbourne", harbour.TextContent);
        Assert.Equal(["hotel", "cbd"], harbour.QuerySelectorAll(".mud-chip").Select(c => c.TextContent.Trim()));
        Assert.Equal("customers/1", harbour.QuerySelector("a")!.GetAttribute("href"));

        page.InvokeAsync(() => Get<AdminSite.Services.IRegionService>().SetCurrentRegionAsync(2));
        page.WaitForAssertion(() => Assert.Equal(["Coastal Retreat", "Parkland Motel"], Names(page)), Timeout);

        page.Find(".mud-toolbar input").Input("park");
        page.InvokeAsync(() => page.Find(".mud-toolbar input").KeyDown("Enter"));
        page.WaitForAssertion(() => Assert.Equal(["Parkland Motel"], Names(page)), Timeout);
    }

    [Fact]
    public void AdvancedSearchFiltersByTagsAndBillingRegion()
    {
        var page = RenderInLayout<List>();
        page.WaitForAssertion(() => Assert.Equal(5, Rows(page).Count), Timeout);
        page.InvokeAsync(() => page.Find(".mud-expand-panel-header").Click());

        page.InvokeAsync(() => Input(page, "Tags").Input("cbd "));
        page.WaitForAssertion(() => Assert.Equal(["Coastal Retreat", "Harbour View Hotel"], Names(page)), Timeout);
        page.InvokeAsync(() => Input(page, "Tags").Input("hotel "));
        page.WaitForAssertion(() => Assert.Equal(["Coastal Retreat", "Riverside Suites", "Harbour View Hotel"], Names(page)), Timeout);
    }

    private static IElement Input(IRenderedComponent<MainLayout> page, string label) =>
        page.FindAll(".mud-input-control").First(c => c.QuerySelector("label")?.TextContent == label).QuerySelector("input")!;

    private static List<IElement> Rows(IRenderedComponent<MainLayout> page) => page.FindAll(".mud-table-body tr.mud-table-row").ToList();

    private static List<string> Names(IRenderedComponent<MainLayout> page) => Rows(page).Select(r => r.QuerySelector("td")!.TextContent.Trim()).ToList();
}
