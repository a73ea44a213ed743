/*
 * Renders the customer list, customer detail and customer-user pages inside the main layout and
 * drives them through their MudBlazor markup, then checks both what is shown and what the test
 * Store holds afterwards. Every step that changes the page runs through page.InvokeAsync, and
 * every check that depends on an asynchronous load or save is retried with WaitForAssertion until
 * the Wait limit. The private and internal helpers at the end find inputs by the exact text of
 * their label, open tabs, pick items in selects and read table rows. The internal helpers are also
 * reused by DashboardEventsTests. Tests share the current region through IRegionService, so a test
 * that sets the region must do so before or while the list is rendered.
 */
using AdminSite.Features.Customers;
using AdminSite.Shared;
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using AdminSite.Services;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace AdminSite.Tests;

public class CustomersTests : AppTestContext
{
    /// <summary>
    /// Single throws when no customer or more than one has the id, so a wrong id fails the test
    /// here rather than at a later property read.
    /// </summary>
    private global::Backend.Customer StoredCustomer(int id) => Store.Customers.Single(c => c.Id == id);

    /// <summary>
    /// In the default region the list shows five customers in this order. Switching to region 2
    /// narrows it to two, and the toolbar search for "park" narrows it to one.
    /// </summary>
    [Fact]
    public void ListShowsCustomersOfTheRegionAndSearches()
    {
        var page = RenderInLayout<List>();
        page.WaitForAssertion(() => Assert.Equal(["Tropic Lodge", "Coastal Retreat", "Parkland Motel", "Riverside Suites", "Harbour View Hotel"], Names(page)), Wait);
        var harbour = Rows(page).Single(r => r.TextContent.Contains("Harbour View Hotel"));
        Assert.Contains("Melbourne", harbour.TextContent);
        // Tag chips keep the order of the stored tags, so the stored Tag "hotel,cbd" becomes the
        // chips ["hotel", "cbd"].
        Assert.Equal(["hotel", "cbd"], harbour.QuerySelectorAll(".mud-chip").Select(c => c.TextContent.Trim()));
        Assert.Equal("customers/1", harbour.QuerySelector("a")!.GetAttribute("href"));

        // The region change goes through the renderer's dispatcher, and the list then reloads from
        // the service without being rendered again by the test.
        page.InvokeAsync(() => Get<IRegionService>().SetCurrentRegionAsync(2));
        page.WaitForAssertion(() => Assert.Equal(["Coastal Retreat", "Parkland Motel"], Names(page)), Wait);

        page.Find(".mud-toolbar input").Input("park");
        // The test fills the search box and then sends Enter, and it waits for the filtered rows
        // before moving on.
        page.InvokeAsync(() => page.Find(".mud-toolbar input").KeyDown("Enter"));
        page.WaitForAssertion(() => Assert.Equal(["Parkland Motel"], Names(page)), Wait);
    }

    /// <summary>
    /// Each Tags entry ends with a space, which the test uses to add the typed tag. Tags combine as
    /// a union: "cbd" gives two names, and adding "hotel" widens that to three rather than
    /// narrowing it.
    /// </summary>
    [Fact]
    public void AdvancedSearchFiltersByTagsAndBillingRegion()
    {
        var page = RenderInLayout<List>();
        page.WaitForAssertion(() => Assert.Equal(5, Rows(page).Count), Wait);
        page.InvokeAsync(() => page.Find(".mud-expand-panel-header").Click());

        page.InvokeAsync(() => Input(page, "Tags").Input("cbd "));
        page.WaitForAssertion(() => Assert.Equal(["Coastal Retreat", "Harbour View Hotel"], Names(page)), Wait);
        page.InvokeAsync(() => Input(page, "Tags").Input("hotel "));
        page.WaitForAssertion(() => Assert.Equal(["Coastal Retreat", "Riverside Suites", "Harbour View Hotel"], Names(page)), Wait);
        Choose(page, "Billing Region", "Adelaide");
        page.WaitForAssertion(() => Assert.Equal(["Coastal Retreat"], Names(page)), Wait);
        // Picks the toggle group whose parent contains "Test Customer" and clicks its second item.
        // Together with the tag and billing filters, this leaves no rows.
        page.InvokeAsync(() => page.FindAll(".mud-toggle-group").Single(g => g.ParentElement!.TextContent.Contains("Test Customer")).QuerySelectorAll(".mud-toggle-item")[1].Click());
        page.WaitForAssertion(() => Assert.Empty(Rows(page)), Wait);
    }

    [Fact]
    public void AddCustomerCreatesTheCustomerInTheRegionAndOpensItsPage()
    {
        // Sets region 1 synchronously before the first render, so the list loads with it and shows
        // only two rows.
        Get<IRegionService>().SetCurrentRegionAsync(1).GetAwaiter().GetResult();
        var page = RenderInLayout<List>();
        page.WaitForAssertion(() => Assert.Equal(2, Rows(page).Count), Wait);
        Click(page, "Add Customer");
        // When a region is current, the add dialog preselects billing region Albury and shows no
        // Region field. The next test shows the opposite case.
        page.WaitForAssertion(() => Assert.Equal("Albury", Input(page, "Billing Region").GetAttribute("value")), Wait);
        Assert.Null(Find(page, "Region"));

        page.InvokeAsync(() => Input(page, "Customer Name").Change("Bayside Hotel"));
        page.InvokeAsync(() => Input(page, "Customer Code").Change("BSH"));
        page.InvokeAsync(() => Input(page, "Email").Change("desk@bayside.example"));
        Choose(page, "Billing Region", "Colac");
        Click(page, "Submit");

        page.WaitForAssertion(() => Assert.EndsWith("/customers/61", Get<NavigationManager>().Uri), Wait);
        var created = StoredCustomer(61);
        // RegionId 1 comes from the current region, not from the form. Picking Colac stores
        // BillingRegionId 7, the same mapping the detail test expects.
        Assert.Equal(("Bayside Hotel", "BSH", 1, 7, true), (created.Company, created.CustomerCode, created.RegionId, created.BillingRegionId, created.Enabled));
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".mud-dialog")), Wait);
    }

    [Fact]
    public void AddCustomerValidatesAndKeepsTheDialogOnAFailedAdd()
    {
        var page = RenderInLayout<List>();
        page.WaitForAssertion(() => Assert.Equal(5, Rows(page).Count), Wait);
        Click(page, "Add Customer");
        // With no region set, the dialog offers Region and defaults it to Victoria. Choosing South
        // Australia resets the billing region to Adelaide.
        page.WaitForAssertion(() => Assert.Equal("Victoria", Input(page, "Region").GetAttribute("value")), Wait);
        Choose(page, "Region", "South Australia");
        page.WaitForAssertion(() => Assert.Equal("Adelaide", Input(page, "Billing Region").GetAttribute("value")), Wait);

        page.InvokeAsync(() => Input(page, "Customer Name").Change("x"));
        // The name is first set to "x" so that clearing it is a real change of value, which the
        // field then validates.
        page.InvokeAsync(() => Input(page, "Customer Name").Change(""));
        page.InvokeAsync(() => Input(page, "Email").Change("not an email"));
        // The message names 'Company', the model property behind the "Customer Name" field.
        page.WaitForAssertion(() => Assert.Contains("'Company' must not be empty.", page.Find(".mud-dialog").TextContent), Wait);
        Assert.Contains("'Email' is not a valid email address.", page.Find(".mud-dialog").TextContent);

        page.InvokeAsync(() => Input(page, "Customer Name").Change("Parkside"));
        page.InvokeAsync(() => Input(page, "Customer Code").Change("PKM"));
        page.InvokeAsync(() => Input(page, "Email").Change("a@b.example"));
        // The form passes validation but the add still fails. The test checks that the dialog
        // stays open and that nothing named Parkside was stored.
        Click(page, "Submit");
        page.WaitForAssertion(() => Assert.Contains("Customer Failed to Add", page.Markup), Wait);
        Assert.NotEmpty(page.FindAll(".mud-dialog"));
        Assert.DoesNotContain(Store.Customers, c => c.Company == "Parkside");
    }

    [Fact]
    public void DetailShowsStockEventsAndUsersAndSavesItsEdits()
    {
        var page = Detail(1);
        Assert.Equal("Harbour View Hotel", page.Find("h5").TextContent);
        // The first tab's table lists stock by product code, and a tree of items is shown beside
        // it.
        page.WaitForAssertion(() => Assert.Contains("BT-01", page.Find(".mud-tabs-panels table").TextContent), Wait);
        Assert.NotEmpty(page.FindAll(".mud-treeview-item"));

        OpenTab(page, "Users");
        // The first cell of each user row is the full name, listed in this order.
        Assert.Equal(["Hannah Host", "Ray Porter"], page.FindAll(".mud-table-body tr").Select(r => r.QuerySelector("td")!.TextContent.Trim()));

        OpenTab(page, "Customer Details");
        // Detail fields stay disabled until Edit is clicked.
        Assert.True(Input(page, "Name").HasAttribute("disabled"));
        Click(page, "Edit");
        page.InvokeAsync(() => Input(page, "Name").Change("Harbour View Grand"));
        page.InvokeAsync(() => Input(page, "Customer Code").Change("HVG"));
        // The trailing space adds "luxury" as a new tag. Tags are saved comma-joined in entry
        // order, so "hotel,cbd" becomes "hotel,cbd,luxury".
        page.InvokeAsync(() => Input(page, "Tags").Input("luxury "));
        page.InvokeAsync(() => Switch(page, "On Hold").Change(true));
        Choose(page, "Billing Region", "Colac");
        Click(page, "Save Changes");

        page.WaitForAssertion(() => Assert.Contains("Changes saved", page.Markup), Wait);
        var saved = StoredCustomer(1);
        Assert.Equal(("Harbour View Grand", "HVG", "hotel,cbd,luxury", true, 7), (saved.Company, saved.CustomerCode, saved.Tag, saved.OnHold, saved.BillingRegionId));
        // A fresh render reads the billing region back from the Store, not from the edited form.
        var reread = OpenTab(Detail(1), "Customer Details");
        Assert.Equal("Colac", Input(reread, "Billing Region").GetAttribute("value"));
    }

    [Fact]
    public void DetailSaysAnUnknownCustomerDoesNotExistAndShowsAFailedSave()
    {
        // Customer 2 has code RSS. Saving the code HVH fails, and the stored code must stay
        // unchanged.
        var page = OpenTab(Detail(2), "Customer Details");
        Click(page, "Edit");
        page.InvokeAsync(() => Input(page, "Customer Code").Change("HVH"));
        Click(page, "Save Changes");
        page.WaitForAssertion(() => Assert.Contains("Failed to save changes", page.Markup), Wait);
        Assert.Equal("RSS", StoredCustomer(2).CustomerCode);

        // Page parameters are passed as name and string value pairs. The unknown id 99 shows a
        // not-found message instead of the form.
        var missing = RenderInLayout<Detail>(("Id", "99"));
        missing.WaitForAssertion(() => Assert.Contains("Customer Doesn't Exist", missing.Markup), Wait);
    }

    [Fact]
    public void StockLevelsFollowTheChosenDateAndTheStockEmailIsRecorded()
    {
        var page = Detail(1);
        var stock = page.FindComponent<AdminSite.Features.Customers.Components.CustomerStockLevelComponent>();
        page.WaitForAssertion(() => Assert.NotEmpty(stock.FindAll("td")), Wait);
        // Send Email starts disabled for the default date.
        Assert.True(stock.FindAll("button").Single(b => b.TextContent.Contains("Send Email")).HasAttribute("disabled"));

        var before = DateTime.Today.AddDays(-30);
        // Raises DateChanged on the picker directly instead of opening its popup. A date 30 days
        // back shows no stock and enables Send Email.
        page.InvokeAsync(() => stock.FindComponent<MudDatePicker>().Instance.DateChanged.InvokeAsync(before));
        page.WaitForAssertion(() => Assert.Contains("No stock on site", stock.Markup), Wait);
        page.InvokeAsync(() => stock.FindAll("button").Single(b => b.TextContent.Contains("Send Email")).Click());

        page.WaitForAssertion(() => Assert.Single(Store.EmailRequests), Wait);
        // Exactly one email request is recorded, carrying customer 1 and the chosen date
        // unchanged.
        Assert.Equal((1, before), (Store.EmailRequests[0].CustomerId, Store.EmailRequests[0].DateEffective));
    }

    [Fact]
    public void AddUserCreatesAWebUserOfTheCustomer()
    {
        var page = OpenTab(Detail(2), "Users");
        page.InvokeAsync(() => Switch(page, "Include Disabled").Change(true));
        // With Include Disabled on, customer 2 lists only Rita Clerk.
        page.WaitForAssertion(() => Assert.Equal(["Rita Clerk"], Names(page)), Wait);
        Click(page, "Add User");
        page.WaitForAssertion(() => Assert.Contains("New Customer User", page.Find(".mud-dialog").TextContent), Wait);
        page.InvokeAsync(() => Input(page, "First Name").Input("Wes"));
        page.InvokeAsync(() => Input(page, "Last Name").Input("Webb"));
        // New users start as legacy users. Turning that off while Customer Web User is also off
        // breaks the rule below and disables Submit.
        page.InvokeAsync(() => Switch(page, "Legacy User").Change(false));
        page.WaitForAssertion(() => Assert.Contains("User is required to be either Legacy user or Customer Web user or both", page.Find(".mud-dialog").TextContent), Wait);
        Assert.True(page.FindAll(".mud-dialog button").Single(b => b.TextContent == "Submit").HasAttribute("disabled"));

        page.InvokeAsync(() => Switch(page, "Customer Web User").Change(true));
        page.InvokeAsync(() => Input(page, "Email").Change("wes@riverside.example"));
        Click(page, "Submit");

        page.WaitForAssertion(() => Assert.Contains("User Successfully Added", page.Markup), Wait);
        var user = Store.Users.Single(u => u.Email == "wes@riverside.example");
        // The stored flags follow the switches: AccessLH false, AccessWeb true, and the user is
        // enabled and belongs to customer 2.
        Assert.Equal(("Wes", "Webb", 2, false, true, true), (user.FirstName, user.Surname, user.CustomerId, user.AccessLH, user.AccessWeb, user.Enabled));
        // The reloaded list still shows the disabled user, as the switch says.
        page.WaitForAssertion(() => Assert.Equal(["Rita Clerk", "Wes Webb"], Names(page)), Wait);
    }

    [Fact]
    public void AddUserChecksTheAccessCodeOfALegacyUser()
    {
        var page = OpenTab(Detail(2), "Users");
        Click(page, "Add User");
        page.WaitForAssertion(() => Assert.NotNull(Find(page, "First Name")), Wait);
        page.InvokeAsync(() => Input(page, "First Name").Input("Lee"));
        page.InvokeAsync(() => Input(page, "Last Name").Input("Legacy"));
        // A legacy user without an access code passes the form but is refused by the add. The
        // refusal message is shown and no user is stored.
        Click(page, "Submit");
        page.WaitForAssertion(() => Assert.Contains("User Failed to Add. Error - AccessCode is required for LH users", page.Markup), Wait);
        Assert.DoesNotContain(Store.Users, u => u.FirstName == "Lee");

        // The dialog stays open with the entries, so adding the code completes the user.
        Assert.NotEmpty(page.FindAll(".mud-dialog"));
        page.InvokeAsync(() => Input(page, "Access Code").Change("4242"));
        Click(page, "Submit");
        page.WaitForAssertion(() => Assert.Equal(("Legacy", "4242"), Store.Users.Where(u => u.FirstName == "Lee").Select(u => (u.Surname, u.AccessCode)).Single()), Wait);
    }

    [Fact]
    public void UserDetailValidatesTheMobileAndSavesItsEdits()
    {
        // User 5 is Hannah Host of Harbour View Hotel, as the breadcrumb and headings below show.
        var page = UserDetail(5);
        Assert.Equal("Harbour View Hotel", page.FindAll(".mud-breadcrumb-item").Last().TextContent.Trim());
        Assert.True(Input(page, "Email").HasAttribute("disabled"));
        Click(page, "Edit");
        // "04x" breaks the mobile rule, which also disables Save Changes.
        page.InvokeAsync(() => Input(page, "Phone Number").Change("04x"));
        page.WaitForAssertion(() => Assert.Contains("Mobile number may only contain digits, spaces and a leading +", page.Markup), Wait);
        Assert.True(page.FindAll("button").Single(b => b.TextContent.Trim() == "Save Changes").HasAttribute("disabled"));

        page.InvokeAsync(() => Input(page, "Phone Number").Change("0411 222 333"));
        page.InvokeAsync(() => Input(page, "Surname").Change("Hostess"));
        Click(page, "Save Changes");
        page.WaitForAssertion(() => Assert.Contains("User updated successfully.", page.Markup), Wait);
        var user = Store.Users.Single(u => u.Id == 5);
        Assert.Equal(("Hostess", "0411 222 333"), (user.Surname, user.Mobile));
        // A fresh render builds the heading from first name and surname, so the saved surname
        // gives "Hannah Hostess".
        Assert.Equal("Hannah Hostess", UserDetail(5).Find("h5").TextContent);
    }

    [Fact]
    public void UserDetailGivesATempCodeDisablesEnablesAndResetsThePassword()
    {
        var page = UserDetail(5);
        // "Generate Temp Code" opens a dialog and "Generate" confirms it. The dialog then shows
        // the code that was saved to the user, with an expiry in the future.
        Click(page, "Generate Temp Code");
        Click(page, "Generate");
        page.WaitForAssertion(() => Assert.Contains("Temp Code: ", page.Find(".mud-dialog").TextContent), Wait);
        var stored = Store.Users.Single(u => u.Id == 5);
        Assert.Contains($"Temp Code: {stored.TempCode}", page.Find(".mud-dialog").TextContent);
        Assert.True(stored.TempCodeExpiry > DateTime.Now);
        page.InvokeAsync(() => page.Find(".mud-dialog .mud-button-close").Click());

        Click(page, "Edit");
        Click(page, "Reset Password");
        // The second click presses the confirmation button that shares the caption.
        Click(page, "Reset Password");
        page.WaitForAssertion(() => Assert.Contains("Email sent for password reset", page.Markup), Wait);

        Click(page, "Edit");
        Click(page, "Disable User");
        page.WaitForAssertion(() => Assert.Contains("Are you sure you want to disable Hannah Host?", page.Find(".mud-dialog").TextContent), Wait);
        Click(page, "Disable");
        page.WaitForAssertion(() => Assert.Equal("Hannah Host (DISABLED)", page.Find("h5").TextContent.Trim()), Wait);
        // `stored` is the Store object fetched earlier, so these checks expect the service to
        // change that same object in place.
        Assert.False(stored.Enabled);
        Click(page, "Enable User");
        Click(page, "Enable");
        page.WaitForAssertion(() => Assert.Equal("Hannah Host", page.Find("h5").TextContent.Trim()), Wait);
        Assert.True(stored.Enabled);
    }

    [Fact]
    public void ViewerSeesNoWriteActions()
    {
        // Signs in with read permissions only. Write actions must then be disabled or absent on
        // the list, the customer detail and the user detail.
        SignIn("viewer@example.com", "[1]", "read:customers", "read:customerusers");
        var list = RenderInLayout<List>();
        list.WaitForAssertion(() => Assert.True(list.FindAll("button").Single(b => b.TextContent.Trim() == "Add Customer").HasAttribute("disabled")), Wait);
        var customer = OpenTab(Detail(1), "Customer Details");
        Assert.DoesNotContain(customer.FindAll("button"), b => b.TextContent.Trim() == "Edit");
        var user = UserDetail(5);
        Assert.DoesNotContain(user.FindAll("button"), b => b.TextContent.Trim() is "Edit" or "Generate Temp Code");
        // An unknown customer-user id shows an alert saying "not found".
        Assert.Contains("not found", RenderInLayout<AdminSite.Features.CustomerUsers.Detail>(("Id", "99")).WaitForElement(".mud-alert", Wait).TextContent);
    }

    /// <summary>
    /// Renders a customer user's page and waits until the heading no longer shows "...Loading", so
    /// callers only see loaded data.
    /// </summary>
    private IRenderedComponent<MainLayout> UserDetail(int id)
    {
        var page = RenderInLayout<AdminSite.Features.CustomerUsers.Detail>(("Id", id.ToString()));
        page.WaitForAssertion(() => Assert.DoesNotContain("...Loading", page.Find("h5").TextContent), Wait);
        return page;
    }

    /// <summary>
    /// Matches the first switch whose text contains the label, so a label that is part of another
    /// switch's text finds whichever comes first. Returns the inner input so callers can Change it
    /// to true or false.
    /// </summary>
    private static IElement Switch(IRenderedComponent<MainLayout> page, string label) =>
        page.FindAll(".mud-switch").First(s => s.TextContent.Contains(label)).QuerySelector("input")!;

    /// <summary>
    /// Renders a customer's detail page and waits until the heading no longer shows "...Loading",
    /// so callers only see loaded data.
    /// </summary>
    private IRenderedComponent<MainLayout> Detail(int id)
    {
        var page = RenderInLayout<Detail>(("Id", id.ToString()));
        page.WaitForAssertion(() => Assert.DoesNotContain("...Loading", page.Find("h5").TextContent), Wait);
        return page;
    }

    /// <summary>
    /// Waits for the tab to exist, clicks it, and waits until it is the active tab. Returns the
    /// same page so calls can chain, as in OpenTab(Detail(1), "Users").
    /// </summary>
    private static IRenderedComponent<MainLayout> OpenTab(IRenderedComponent<MainLayout> page, string title)
    {
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".mud-tab"), t => t.TextContent.Trim() == title), Wait);
        page.InvokeAsync(() => page.FindAll(".mud-tab").First(t => t.TextContent.Trim() == title).Click());
        page.WaitForAssertion(() => Assert.Equal(title, page.Find(".mud-tab-active").TextContent.Trim()), Wait);
        return page;
    }

    /// <summary>
    /// Opens the select whose label equals the given text exactly, picks the item, and waits until
    /// the input shows the item. This guarantees the choice has been applied before the caller
    /// continues.
    /// </summary>
    internal static void Choose(IRenderedComponent<MainLayout> page, string label, string item)
    {
        page.WaitForAssertion(() => Assert.NotNull(Find(page, label)), Wait);
        page.InvokeAsync(() => page.FindAll(".mud-input-control.mud-select").First(c => c.QuerySelector("label")?.TextContent == label).Click());
        PickItem(page, item);
        page.WaitForAssertion(() => Assert.Equal(item, Input(page, label).GetAttribute("value")), Wait);
    }

    /// <summary>
    /// Only items inside an open popover are considered. The first wait covers the popover
    /// rendering after the select is clicked.
    /// </summary>
    internal static void PickItem(IRenderedComponent<MainLayout> page, string item)
    {
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".mud-popover-open .mud-list-item"), i => i.TextContent.Trim() == item), Wait);
        page.InvokeAsync(() => page.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Trim() == item).Click());
    }

    /// <summary>
    /// Returns null when no input control has a label with exactly this text, which lets tests
    /// check that a field is absent.
    /// </summary>
    internal static IElement? Find(IRenderedComponent<MainLayout> page, string label) =>
        page.FindAll(".mud-input-control").FirstOrDefault(c => c.QuerySelector("label")?.TextContent == label)?.QuerySelector("input");

    /// <summary>
    /// Assumes the field exists; when it does not, this returns null.
    /// </summary>
    internal static IElement Input(IRenderedComponent<MainLayout> page, string label) => Find(page, label)!;

    /// <summary>
    /// Returns only data rows inside the table body, in the order they are displayed.
    /// </summary>
    internal static List<IElement> Rows(IRenderedComponent<MainLayout> page) => page.FindAll(".mud-table-body tr.mud-table-row").ToList();

    /// <summary>
    /// Returns the trimmed first-cell text of each row in display order. DashboardEventsTests
    /// reuses it.
    /// </summary>
    internal static List<string> Names(IRenderedComponent<MainLayout> page) => Rows(page).Select(r => r.QuerySelector("td")!.TextContent.Trim()).ToList();
}
