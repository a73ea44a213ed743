/*
 * Drives the product list, the Add Product dialog and the product detail page through the full
 * layout against the in-memory Store, which starts with six products whose codes include BT-01 and
 * HT-01. Each test renders a page with RenderInLayout and acts through clicks and field changes.
 * It then waits with WaitForAssertion until the markup, the Store or the NavigationManager URI
 * shows the outcome. The private helpers find rows, buttons and labelled inputs by their visible
 * text, so they stop matching if that text changes. AddProduct and EditHandTowel return right
 * after Submit or Save Changes, and each caller waits for the notice it expects.
 */
using System.Reflection;
using AdminSite.Features.Products;
using AdminSite.Features.Products.Components;
using AdminSite.Services;
using AdminSite.Shared;
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace AdminSite.Tests;

public class ProductsTests : AppTestContext
{
    /// <summary>
    /// Reads the visible rows of the table body as their text run through Squish, which is why a
    /// whole row compares as one string such as "Bath Towel BT-01".
    /// </summary>
    private static List<string> Rows(IRenderedComponent<MainLayout> page) =>
        page.FindAll(".mud-table-body tr.mud-table-row").Select(r => r.TextContent.Squish()).ToList();

    /// <summary>
    /// Takes the first button whose trimmed text equals text exactly and throws when there is none,
    /// so use it inside a WaitForAssertion or where the button is surely drawn already.
    /// </summary>
    private static IElement FindButton(IRenderedComponent<MainLayout> page, string text) =>
        page.FindAll("button").First(b => b.TextContent.Trim() == text);

    private static IElement Button(IRenderedComponent<MainLayout> page, string text)
    {
        IElement? button = null;
        // WaitForAssertion retries the lookup on each render until First stops throwing or Wait
        // runs out, so a button that only appears after loading is still found.
        page.WaitForAssertion(() => button = FindButton(page, text), Wait);
        return button!;
    }

    /// <summary>
    /// Within the scope selector, finds the first input control whose whole trimmed text is exactly
    /// label and returns its input element; a control that shows any text besides its label is
    /// skipped.
    /// </summary>
    private static IElement Field(IRenderedComponent<MainLayout> page, string scope, string label) =>
        page.FindAll($"{scope} .mud-input-control").First(c => c.TextContent.Trim() == label).QuerySelector("input")!;

    /// <summary>Fills the Add Product dialog opened from the list and submits it.</summary>
    private IRenderedComponent<MainLayout> AddProduct(string description, string sku)
    {
        var page = RenderInLayout<List>();
        Button(page, "Add Product").Click();
        // The dialog must be open before its fields are looked up, or Field throws.
        page.WaitForAssertion(() => Assert.Contains("New Product", page.Find(".mud-dialog").TextContent), Wait);
        // Changes go through InvokeAsync so the bound values update on the renderer's dispatcher
        // before Submit is clicked.
        page.InvokeAsync(() => Field(page, ".mud-dialog", "Description").Change(description));
        page.InvokeAsync(() => Field(page, ".mud-dialog", "Product Code").Change(sku));
        // The page is returned without waiting for the result, so each caller asserts the success
        // or failure notice it expects.
        Button(page, "Submit").Click();
        return page;
    }

    [Fact]
    public void ListShowsNameAndCodeSortsSearchesPagesAndReloadsOnRegionChange()
    {
        // Adds six robes with ids 7 to 12 to the six stored products, so the twelve rows need two
        // pages of ten.
        for (var id = 7; id <= 12; id++)
        {
            Store.Products.Add(new global::Backend.Product { Id = id, Description = $"Robe {id}", Sku = $"RB-{id:00}", Statindex = id - 1 });
        }
        var page = RenderInLayout<List>();
        page.WaitForAssertion(() => Assert.Equal(10, Rows(page).Count), Wait);
        Assert.Equal("Bath Towel BT-01", Rows(page)[0]);
        Assert.Contains("1-10 of 12", page.Find(".mud-table-pagination").TextContent);
        Assert.Equal("products/1", page.Find(".mud-table-body a").GetAttribute("href"));

        // The second sortable header sorts by code: the first click sorts ascending and puts BM-01
        // on top, the second sorts descending and puts RB-12 on top.
        page.InvokeAsync(() => page.FindAll(".sortable-column-header")[1].Click());
        page.WaitForAssertion(() => Assert.Equal("Bath Mat BM-01", Rows(page)[0]), Wait);
        page.InvokeAsync(() => page.FindAll(".sortable-column-header")[1].Click());
        page.WaitForAssertion(() => Assert.Equal("Robe 12 RB-12", Rows(page)[0]), Wait);
        // The third pagination action moves to the second page, which in descending code order
        // holds the two lowest codes, BT-01 then BM-01.
        page.InvokeAsync(() => page.FindAll(".mud-table-pagination-actions button")[2].Click());
        page.WaitForAssertion(() => Assert.Equal(["Bath Towel BT-01", "Bath Mat BM-01"], Rows(page)), Wait);

        // The search term is typed first and only applied on Enter, which leaves just the two
        // sheets.
        page.Find(".mud-toolbar input").Input("sheet");
        page.InvokeAsync(() => page.Find(".mud-toolbar input").KeyDown("Enter"));
        page.WaitForAssertion(() => Assert.Equal(["Queen Sheet QS-01", "King Sheet KS-01"], Rows(page)), Wait);

        // A third sheet is added without the page knowing; only the reload set off by the region
        // change can bring it in, and the kept search term still applies, giving three rows.
        Store.Products.Add(new global::Backend.Product { Id = 13, Description = "Flat Sheet", Sku = "FS-01", Statindex = 12 });
        page.InvokeAsync(() => Get<IRegionService>().SetCurrentRegionAsync(2));
        page.WaitForAssertion(() => Assert.Equal(3, Rows(page).Count), Wait);
    }

    [Fact]
    public void AddProductCreatesItAndOpensItsPage()
    {
        var page = AddProduct("Beach Towel", "BCH-01");
        page.WaitForAssertion(() => Assert.Contains("Product Added Successfully", page.Markup), Wait);
        var product = Store.Products.Single(p => p.Sku == "BCH-01");
        Assert.Equal(("Beach Towel", true, 6), (product.Description, product.Enabled, product.Statindex));
        // After the add, the page navigates to the new product's own page and the dialog closes.
        page.WaitForAssertion(() => Assert.EndsWith($"products/{product.Id}", Get<NavigationManager>().Uri), Wait);
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".mud-dialog")), Wait);
    }

    [Fact]
    public void AddProductWithATakenCodeShowsItsErrorNotice()
    {
        // bt-01 differs from the stored BT-01 only in case, yet the add is refused: the Store
        // keeps its six products and no product page is opened.
        var page = AddProduct("Another Towel", "bt-01");
        page.WaitForAssertion(() => Assert.Contains("Product Failed to Add", page.Markup), Wait);
        Assert.Equal(6, Store.Products.Count);
        Assert.DoesNotContain("products/", Get<NavigationManager>().Uri);
    }

    [Fact]
    public void AddProductDialogLetsGoOfTheRegionServiceOnceClosed()
    {
        var page = RenderInLayout<List>();
        Button(page, "Add Product").Click();
        page.WaitForAssertion(() => Assert.Contains("New Product", page.Find(".mud-dialog").TextContent), Wait);
        // While open, the dialog has a handler subscribed to the region service's RegionChanged;
        // after Cancel none of its handlers may remain, so the service neither keeps a closed
        // dialog alive nor calls it on later region changes.
        Assert.Contains(RegionChangedHandlers(), h => h.Target is AddProductDialog);

        Button(page, "Cancel").Click();
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".mud-dialog")), Wait);
        Assert.DoesNotContain(RegionChangedHandlers(), h => h.Target is AddProductDialog);
    }

    /// <summary>
    /// Reads the non-public RegionChanged event field of RegionService by reflection; an event with
    /// no subscribers holds null, which yields an empty array. GetValue only works if the service
    /// from Get is a RegionService.
    /// </summary>
    private Delegate[] RegionChangedHandlers() =>
        ((Delegate?)typeof(RegionService).GetField("RegionChanged", BindingFlags.Instance | BindingFlags.NonPublic)!
            .GetValue(Get<IRegionService>()))?.GetInvocationList() ?? [];

    [Fact]
    public void DetailEditsAndSavesTheProduct()
    {
        var page = EditHandTowel("Hand Towel Large", "HT-02");
        page.WaitForAssertion(() => Assert.Contains("Product Updated", page.Markup), Wait);
        var stored = Store.Products.Single(p => p.Id == 2);
        Assert.Equal(("Hand Towel Large", "HT-02"), (stored.Description, stored.Sku));
        // A fresh Detail render loads product 2 again, so the saved code is shown as read back
        // rather than left over from the edit.
        var reread = RenderInLayout<Detail>(("Id", "2"));
        reread.WaitForAssertion(() => Assert.Equal("HT-02", Field(reread, ".mud-tabs-panels", "Product Code").GetAttribute("value")), Wait);
    }

    [Fact]
    public void DetailShowsAFailedUpdateAndLeavesEditMode()
    {
        // BT-01 already belongs to another product, so the update fails, the stored code stays
        // HT-01 and the form goes back to read-only.
        var page = EditHandTowel("Hand Towel", "BT-01");
        page.WaitForAssertion(() => Assert.Contains("Product failed to update.", page.Markup), Wait);
        Assert.Equal("HT-01", Store.Products.Single(p => p.Id == 2).Sku);
        page.WaitForAssertion(() => Assert.True(Field(page, ".mud-tabs-panels", "Name").HasAttribute("readonly")), Wait);
    }

    /// <summary>Opens Hand Towel, edits its name and code and saves.</summary>
    private IRenderedComponent<MainLayout> EditHandTowel(string name, string code)
    {
        // Product 2 is Hand Towel; the page opens read-only and only Edit unlocks its fields.
        var page = RenderInLayout<Detail>(("Id", "2"));
        page.WaitForAssertion(() => Assert.Equal("Hand Towel", page.Find("h5").TextContent), Wait);
        Assert.True(Field(page, ".mud-tabs-panels", "Name").HasAttribute("readonly"));

        Button(page, "Edit").Click();
        page.WaitForAssertion(() => Assert.False(Field(page, ".mud-tabs-panels", "Name").HasAttribute("readonly")), Wait);
        page.InvokeAsync(() => Field(page, ".mud-tabs-panels", "Name").Change(name));
        page.InvokeAsync(() => Field(page, ".mud-tabs-panels", "Product Code").Change(code));
        // Save Changes stays disabled until the edits register; FindButton is used here because
        // the assertion around it is already retried.
        page.WaitForAssertion(() => Assert.False(FindButton(page, "Save Changes").HasAttribute("disabled")), Wait);
        Button(page, "Save Changes").Click();
        return page;
    }

    [Fact]
    public void DetailOfAnUnknownProductSaysNotFound()
    {
        // No stored product has Id 99.
        var page = RenderInLayout<Detail>(("Id", "99"));
        page.WaitForAssertion(() => Assert.Contains("Product Not found", page.Markup), Wait);
        // The layout's region picker finishes loading before the backend goes: a regions call that
        // fails keeps RegionService's static lock taken for the tests that follow.
        page.WaitForAssertion(() => page.Find(".mud-appbar .mud-menu"), Wait);
    }

    [Fact]
    public void ViewerCannotAddOrEditProducts()
    {
        // Signs in with the region claim [1] and only read:products, so write actions must be off:
        // Add Product is drawn but disabled, and the detail card shows no action buttons at all.
        SignIn("viewer@example.com", "[1]", "read:products");
        var list = RenderInLayout<List>();
        list.WaitForAssertion(() => Assert.True(FindButton(list, "Add Product").HasAttribute("disabled")), Wait);

        var page = RenderInLayout<Detail>(("Id", "2"));
        page.WaitForAssertion(() => Assert.Equal("Hand Towel", page.Find("h5").TextContent), Wait);
        Assert.Empty(page.FindAll(".mud-card-actions button"));
    }
}
