/*
 * Drives the admin-user and role pages inside the main layout, then checks both the rendered
 * markup and the shared in-memory Store that the pages' requests read and change. Each test
 * renders a page and acts on it through the PageActions helpers or by invoking MudBlazor component
 * callbacks directly. It then waits with WaitForAssertion for the asynchronous load or save to
 * show, and reads the Store under a lock to prove what was kept. The tests lean on the seeded
 * data: three users, among them ids 2, 3 and 4, three roles including rol_viewer and rol_hotel,
 * and regions 1 and 2. A refusal is checked both by the message shown and by the Store staying as
 * it was.
 */
using AdminSite.Features.AdminUser.Components;
using AdminSite.Shared;
using AngleSharp.Dom;
using Common.Contracts.Auth.Roles;
using Common.Contracts.Regions;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using AdminUsers = AdminSite.Features.AdminUser;
using Roles = AdminSite.Features.Roles;
using static AdminSite.Tests.PageActions;

namespace AdminSite.Tests;

public class AdminUsersRolesTests : AppTestContext
{
    /// <summary>
    /// Single fails the test if the id is missing or appears twice. A lookup therefore also proves
    /// the user still exists exactly once, and after a delete it would throw.
    /// </summary>
    private Backend.User StoredUser(int id)
    {
        lock (Store) return Store.Users.Single(u => u.Id == id);
    }

    /// <summary>
    /// The name is matched exactly, including case. After a rename, Single fails if no role or two
    /// roles carry the new name.
    /// </summary>
    private Backend.Role StoredRole(string name)
    {
        lock (Store) return Store.Roles.Single(r => r.Name == name);
    }

    /// <summary>
    /// Passes the id as the Id route parameter and waits for the heading. Callers therefore act
    /// only once the detail has rendered, and an unknown id makes the wait time out.
    /// </summary>
    private IRenderedComponent<MainLayout> UserDetail(int id)
    {
        var page = RenderInLayout<AdminUsers.Detail>(("Id", id.ToString()));
        page.WaitForAssertion(() => Assert.Contains("User Details", page.Markup), Wait);
        return page;
    }

    [Fact]
    public void UserListPagesSearchesAndFiltersStoredUsers()
    {
        lock (Store)
        {
            // Adds ids 20 to 29, ten users with no email. With the three seeded users that makes
            // 13, which spans two pages of 10.
            for (var id = 20; id < 30; id++)
            {
                Store.Users.Add(new Backend.User { Id = id, Discriminator = "AdminUser", FirstName = "Temp", Surname = $"Staff {id}", AccessLH = true, Enabled = true, CustomerId = 60 });
            }
        }
        var page = RenderInLayout<AdminUsers.List>();
        page.WaitForAssertion(() => Assert.Equal(10, Rows(page).Count), Wait);
        Assert.Contains("Alex Admin", Rows(page)[0]);
        Assert.Equal("adminuser/2", page.Find(".mud-table-body a").GetAttribute("href"));
        // 13 = 3 seeded + 10 added, so page one shows 10 rows with Alex Admin first, linked by id
        // to adminuser/2. Page two holds the remaining 3, the last being Temp Staff 29.
        Assert.Contains("1-10 of 13", page.Find(".mud-table-pagination").TextContent);
        // The pager's buttons are first, previous, next and last, so index 2 moves to the next
        // page.
        page.InvokeAsync(() => page.FindAll(".mud-table-pagination-actions button")[2].Click());
        page.WaitForAssertion(() => Assert.Equal(3, Rows(page).Count), Wait);
        Assert.Contains("Temp Staff 29", Rows(page)[2]);

        page.InvokeAsync(() => page.Find(".mud-toolbar input").Input("viewer"));
        page.InvokeAsync(() => page.Find(".mud-toolbar input").KeyDown("Enter"));
        // The typed text is followed by Enter before the filter is expected to narrow the 13 users
        // to the single Vera Viewer row.
        page.WaitForAssertion(() => Assert.Contains("Vera Viewer", Assert.Single(Rows(page))), Wait);

        // Clearing the search first makes the toggle filter apply to every user again, not just
        // the earlier search result.
        page.InvokeAsync(() => page.Find(".mud-toolbar input").Input(""));
        page.InvokeAsync(() => page.FindAll(".mud-toggle-item").Where(t => t.TextContent.Contains("True")).ElementAt(2).Click());
        page.WaitForAssertion(() => Assert.Equal(2, Rows(page).Count), Wait);
        // Of the toggle items reading True, the third is chosen. The two rows left must all show
        // an @example.com address, so none of the ten added users, who have no email, survive this
        // filter.
        Assert.All(Rows(page), r => Assert.Contains("@example.com", r));
    }

    /// <summary>Opens Add User from the list and fills in Nina, a web admin of South Australia with the roles given.</summary>
    private IRenderedComponent<MainLayout> AddWebUser(string email, params ListRolesResponse[] roles)
    {
        var page = RenderInLayout<AdminUsers.List>();
        // Waiting for the three seeded rows makes sure the list has loaded before Add User is
        // clicked.
        page.WaitForAssertion(() => Assert.Equal(3, Rows(page).Count), Wait);
        Click(page, "Add User");
        // The roles select appearing marks the dialog as rendered. The labelled fields are only
        // looked up after that.
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindComponents<AllowedRolesSelect>()), Wait);
        page.InvokeAsync(() => Input(page, "First Name").Change("Nina"));
        page.InvokeAsync(() => Input(page, "Last Name").Change("New"));
        page.InvokeAsync(() => Input(page, "Mobile").Change("0400 000 009"));
        page.InvokeAsync(() => Input(page, "Email").Change(email));
        var select = page.FindComponent<AllowedRolesSelect>().FindComponent<MudSelect<ListRolesResponse>>();
        // Roles are set by invoking the select's SelectedValuesChanged callback rather than
        // opening the dropdown. Passing no roles leaves the selection empty, which the refused-add
        // test relies on.
        page.InvokeAsync(() => select.Instance.SelectedValuesChanged.InvokeAsync(roles));
        var regions = page.FindComponent<AllowedRegionsSelect>().FindComponent<MudSelect<ListRegionResponse>>();
        // Only Id 2 matters for what is stored. The region name is there for the select's display.
        page.InvokeAsync(() => regions.Instance.SelectedValuesChanged.InvokeAsync([new ListRegionResponse { Id = 2, Name = "South Australia" }]));
        return page;
    }

    [Fact]
    public void AddUserCreatesAWebAdminWithRolesAndRegions()
    {
        var page = AddWebUser("nina@example.com", new ListRolesResponse { Id = "rol_viewer", Name = "Viewer" });
        Click(page, "Submit");

        page.WaitForAssertion(() => Assert.Contains("User Added Successfully", page.Markup), Wait);
        Backend.User user;
        lock (Store) user = Store.Users.Single(u => u.Email == "nina@example.com");
        Assert.Equal(("Nina", "New", "0400 000 009"), (user.FirstName, user.Surname, user.Mobile));
        // Roles are expected back as names ("Viewer" for rol_viewer) and regions as ids.
        // AddWebUser never touches the access switches, so AccessWeb being true means the add form
        // starts with web access on.
        Assert.Equal(["Viewer"], user.Roles);
        Assert.Equal([2], user.AllowedRegionIds);
        Assert.True(user.AccessWeb && user.Enabled);
    }

    [Fact]
    public void AddUserNeedsStaffOrWebAccess()
    {
        var page = RenderInLayout<AdminUsers.List>();
        page.WaitForAssertion(() => Assert.Equal(3, Rows(page).Count), Wait);
        Click(page, "Add User");
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindComponents<AllowedRolesSelect>()), Wait);
        // Index 1 is the web access switch. Staff access starts off (the staff-region test has to
        // switch index 0 on), so turning web off leaves neither. The form then shows its
        // validation text and disables Submit.
        page.InvokeAsync(() => page.FindComponents<MudSwitch<bool?>>()[1].Find("input").Change(false));

        page.WaitForAssertion(() => Assert.Contains("User is required to be either either Staff or Admin Users or both", page.Markup), Wait);
        Assert.True(page.FindAll(".mud-dialog button").Single(b => b.TextContent.Trim() == "Submit").HasAttribute("disabled"));
    }

    [Fact]
    public void AddUserThatIsRefusedKeepsTheDialogAndItsInput()
    {
        // No roles are passed, so the first submit is refused for the empty role list. The dialog
        // stays open and keeps the typed first name.
        var page = AddWebUser("admin@example.com");
        Click(page, "Submit");
        page.WaitForAssertion(() => Assert.Contains("User Failed to Add. Error - Roles is empty for Admin user", page.Markup), Wait);
        Assert.Equal("Nina", Input(page, "First Name").GetAttribute("value"));

        var roles = page.FindComponent<AllowedRolesSelect>().FindComponent<MudSelect<ListRolesResponse>>();
        page.InvokeAsync(() => roles.Instance.SelectedValuesChanged.InvokeAsync([new ListRolesResponse { Id = "rol_viewer", Name = "Viewer" }]));
        Click(page, "Submit");
        // Once a role is chosen, the next refusal is for the email, which a seeded user already
        // holds. The email field keeps its value.
        page.WaitForAssertion(() => Assert.Contains("admin@example.com is already used", page.Markup), Wait);
        Assert.Equal("admin@example.com", Input(page, "Email").GetAttribute("value"));
        // Neither failed submit may leave a partial record in the Store.
        lock (Store) Assert.DoesNotContain(Store.Users, u => u.FirstName == "Nina");
    }

    [Fact]
    public void AddUserWithStaffAndWebAccessKeepsTheChosenStaffRegion()
    {
        var page = AddWebUser("nina@example.com", new ListRolesResponse { Id = "rol_viewer", Name = "Viewer" });
        // Index 0 switches staff access on. The access code field and the staff-region
        // MudSelect<int> only appear after that, hence the wait before they are used.
        page.InvokeAsync(() => page.FindComponents<MudSwitch<bool?>>()[0].Find("input").Change(true));
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindComponents<MudSelect<int>>()), Wait);
        page.InvokeAsync(() => Input(page, "Access Code").Change("5150"));
        // The value 60 given through ValueChanged is expected back as the stored CustomerId. This
        // shows the staff region is kept when web access is on as well.
        page.InvokeAsync(() => page.FindComponent<MudSelect<int>>().Instance.ValueChanged.InvokeAsync(60));
        Click(page, "Submit");

        page.WaitForAssertion(() => Assert.Contains("User Added Successfully", page.Markup), Wait);
        Backend.User user;
        lock (Store) user = Store.Users.Single(u => u.Email == "nina@example.com");
        Assert.True(user.AccessLH && user.AccessWeb);
        Assert.Equal(60, user.CustomerId);
    }

    [Fact]
    public void UserDetailEditsAndSavesRolesRegionsAndNotifications()
    {
        var page = UserDetail(3);
        Click(page, "Edit");
        page.InvokeAsync(() => Input(page, "First Name").Change("Veronica"));
        // Pick searches "Stock" and takes the "Stock low" suggestion. After saving, user 3's
        // NotificationIds are expected to be exactly [1, 2].
        Pick(page, "Stock", "Stock low");
        // Roles and regions sit on the Permissions tab, so it is opened and its selects waited for
        // before FindComponent can reach them.
        page.InvokeAsync(() => page.FindAll(".mud-tab").First(t => t.TextContent.Trim() == "Permissions").Click());
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindComponents<AllowedRolesSelect>()), Wait);
        var roles = page.FindComponent<AllowedRolesSelect>().FindComponent<MudSelect<ListRolesResponse>>();
        page.InvokeAsync(() => roles.Instance.SelectedValuesChanged.InvokeAsync([new ListRolesResponse { Id = "rol_hotel", Name = "Hotel" }]));
        var regions = page.FindComponent<AllowedRegionsSelect>().FindComponent<MudSelect<ListRegionResponse>>();
        // Only Id is set on each region, and only the ids are expected in AllowedRegionIds.
        page.InvokeAsync(() => regions.Instance.SelectedValuesChanged.InvokeAsync([new ListRegionResponse { Id = 1 }, new ListRegionResponse { Id = 2 }]));
        Click(page, "Save Changes");

        page.WaitForAssertion(() => Assert.Contains("User updated successfully", page.Markup), Wait);
        var user = StoredUser(3);
        Assert.Equal("Veronica", user.FirstName);
        Assert.Equal(["Hotel"], user.Roles);
        Assert.Equal([1, 2], user.AllowedRegionIds);
        Assert.Equal([1, 2], user.NotificationIds);
        // A freshly rendered detail must show the saved first name with the surname Viewer. This
        // proves the change is read back from the Store, not just held by the edited page.
        Assert.Contains("Veronica Viewer", UserDetail(3).Markup);
    }

    [Fact]
    public void UserDetailSaveKeepsTheNotificationsLeftAlone()
    {
        var page = UserDetail(2);
        Click(page, "Edit");
        page.InvokeAsync(() => Input(page, "Surname").Change("Adams"));
        Click(page, "Save Changes");

        page.WaitForAssertion(() => Assert.Contains("User updated successfully", page.Markup), Wait);
        Assert.Equal("Adams", StoredUser(2).Surname);
        // Saving a surname change without touching the notification picker must leave user 2's
        // NotificationIds at [1, 2].
        Assert.Equal([1, 2], StoredUser(2).NotificationIds);
    }

    [Fact]
    public void UserDetailRefusesAWebUserWithoutRolesOrWithAnEmailInUse()
    {
        var page = UserDetail(3);
        Click(page, "Edit");
        page.InvokeAsync(() => page.FindAll(".mud-tab").First(t => t.TextContent.Trim() == "Permissions").Click());
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindComponents<AllowedRolesSelect>()), Wait);
        var roles = page.FindComponent<AllowedRolesSelect>().FindComponent<MudSelect<ListRolesResponse>>();
        page.InvokeAsync(() => roles.Instance.SelectedValuesChanged.InvokeAsync([]));
        Click(page, "Save Changes");
        page.WaitForAssertion(() => Assert.Contains("User Failed to Update. Error - Roles is empty for Admin user", page.Markup), Wait);
        // The refused save leaves the stored roles at [Viewer]. Meanwhile the select keeps the
        // empty choice and stays enabled, so the user can correct it in place.
        Assert.Equal(["Viewer"], StoredUser(3).Roles);
        Assert.Empty(roles.Instance.SelectedValues!);
        Assert.False(roles.Instance.Disabled);

        page = UserDetail(4);
        Click(page, "Edit");
        // User 4 starts without web access, which the final check expects unchanged. Switching
        // index 1 on makes it a web user, so a region and a role are set before the duplicate
        // email is tried, leaving the email as the only reason to refuse.
        page.InvokeAsync(() => page.FindComponents<MudSwitch<bool?>>()[1].Find("input").Change(true));
        page.InvokeAsync(() => Input(page, "Email").Change("admin@example.com"));
        page.InvokeAsync(() => page.FindAll(".mud-tab").First(t => t.TextContent.Trim() == "Permissions").Click());
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindComponents<AllowedRegionsSelect>()), Wait);
        var regions = page.FindComponent<AllowedRegionsSelect>().FindComponent<MudSelect<ListRegionResponse>>();
        page.InvokeAsync(() => regions.Instance.SelectedValuesChanged.InvokeAsync([new ListRegionResponse { Id = 1 }]));
        roles = page.FindComponent<AllowedRolesSelect>().FindComponent<MudSelect<ListRolesResponse>>();
        page.InvokeAsync(() => roles.Instance.SelectedValuesChanged.InvokeAsync([new ListRolesResponse { Id = "rol_viewer", Name = "Viewer" }]));
        Click(page, "Save Changes");
        page.WaitForAssertion(() => Assert.Contains("admin@example.com is already used", page.Markup), Wait);
        Assert.False(StoredUser(4).AccessWeb);
        // After the refusal the page is still in edit mode: the Permissions tab and the Save
        // Changes button remain.
        Assert.Contains(page.FindAll(".mud-tab"), t => t.TextContent.Trim() == "Permissions");
        Assert.Contains(page.FindAll("button"), b => b.TextContent.Trim() == "Save Changes");
    }

    [Fact]
    public void UserDetailShowsAnErrorPageThatIsNotJson()
    {
        // The request for user 3 is made to fail with a body that is not JSON. The page must still
        // show its not-found text plus the request error, which the assertion expects to carry
        // status 502.
        FailWithTextError(() => "/api/adminusers/3");
        var page = RenderInLayout<AdminUsers.Detail>(("Id", "3"));
        page.WaitForAssertion(() => Assert.Contains("User not found", page.Markup), Wait);
        Assert.Contains("Something went wrong with the request - Response status code does not indicate success: 502", page.Markup);
    }

    [Fact]
    public void TempCodePasswordResetAndDeleteFromTheUserDetail()
    {
        var page = UserDetail(2);
        Click(page, "Generate Temp Code");
        Click(page, "Generate");
        // The first click opens the temp code dialog and the second generates a code. The shown
        // code is compared inside the wait with user 2's stored TempCode, so it is read again
        // after generation.
        page.WaitForAssertion(() => Assert.Contains("Temp Code: " + StoredUser(2).TempCode, page.Markup), Wait);
        Click(page, "Cancel");

        Click(page, "Edit");
        Click(page, "Reset Password");
        page.WaitForAssertion(() => Assert.Contains("Alex will receive a password reset email.", page.Markup), Wait);
        // Only buttons inside the dialog are searched. Last takes the final one reading Reset
        // Password, the confirming button.
        page.InvokeAsync(() => page.FindAll(".mud-dialog button").Last(b => b.TextContent.Trim() == "Reset Password").Click());
        page.WaitForAssertion(() => Assert.Contains("Email sent for Password Reset", page.Markup), Wait);

        page = UserDetail(4);
        Click(page, "Edit");
        Click(page, "Delete User");
        page.WaitForAssertion(() => Assert.Contains("Are you sure you want to delete Sam Staff?", page.Markup), Wait);
        page.InvokeAsync(() => page.FindAll(".mud-dialog button").First(b => b.TextContent.Trim() == "Delete").Click());
        page.WaitForAssertion(() => Assert.Contains("User deleted", page.Markup), Wait);
        // The delete must remove user 4 from the Store and then navigate to the adminusers list.
        // TrimEnd lets the URI end with or without a slash.
        lock (Store) Assert.DoesNotContain(Store.Users, u => u.Id == 4);
        page.WaitForAssertion(() => Assert.EndsWith("/adminusers", Get<Microsoft.AspNetCore.Components.NavigationManager>().Uri.TrimEnd('/')), Wait);
        var list = RenderInLayout<AdminUsers.List>();
        // A newly rendered list shows the two seeded users that remain.
        list.WaitForAssertion(() => Assert.Equal(2, Rows(list).Count), Wait);
    }

    [Fact]
    public void RoleListAddsARoleWithItsPermissions()
    {
        var page = RenderInLayout<Roles.List>();
        page.WaitForAssertion(() => Assert.Equal(3, Rows(page).Count), Wait);
        // Three seeded roles are listed, and the third row carries the description Read-only
        // access.
        Assert.Contains("Read-only access", Rows(page)[2]);
        Click(page, "Add Role");
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".mud-dialog")), Wait);
        page.InvokeAsync(() => Input(page, "Role Name").Change("Auditor"));
        page.InvokeAsync(() => Input(page, "Description").Change("Reads reports"));
        // Searching "reports" and choosing "Run reports" is expected to store the permission value
        // read:reports, not the label.
        Pick(page, "reports", "Run reports");
        Click(page, "Submit");

        page.WaitForAssertion(() => Assert.Contains("Role Added Successfully", page.Markup), Wait);
        var role = StoredRole("Auditor");
        Assert.Equal("Reads reports", role.Description);
        Assert.Equal(["read:reports"], role.Permissions);
        // After the add, the page moves to the new role's detail route, built from the id the
        // Store gave it.
        page.WaitForAssertion(() => Assert.EndsWith("roles/" + role.Id, Get<Microsoft.AspNetCore.Components.NavigationManager>().Uri), Wait);
    }

    [Fact]
    public void RoleDetailEditsAndSavesNameAndPermissions()
    {
        var page = RenderInLayout<Roles.Detail>(("Id", "rol_hotel"));
        page.WaitForAssertion(() => Assert.Contains("Role Details", page.Markup), Wait);
        Click(page, "Edit");
        page.InvokeAsync(() => Input(page, "Name").Change("Hotelier"));
        // The saved permission list is expected to be exactly read:dashboard.
        Pick(page, "read:dash", "read:dashboard");
        Click(page, "Save Changes");

        page.WaitForAssertion(() => Assert.Contains("Role Updated", page.Markup), Wait);
        Assert.Equal(["read:dashboard"], StoredRole("Hotelier").Permissions);
        // Users hold roles by name, so the rename must also reach user 2, whose roles are expected
        // to read Admin and Hotelier.
        Assert.Equal(["Admin", "Hotelier"], StoredUser(2).Roles);

        // An id with no matching role renders the not-found text instead of the details.
        var unknown = RenderInLayout<Roles.Detail>(("Id", "rol_none"));
        unknown.WaitForAssertion(() => Assert.Contains("Role not found", unknown.Markup), Wait);
    }

    [Fact]
    public void RolesRefuseATakenOrMissingName()
    {
        var page = RenderInLayout<Roles.List>();
        page.WaitForAssertion(() => Assert.Equal(3, Rows(page).Count), Wait);
        Click(page, "Add Role");
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".mud-dialog")), Wait);
        // "viewer" differs from the seeded Viewer only in case and is still refused. The Store
        // keeps its three roles.
        page.InvokeAsync(() => Input(page, "Role Name").Change("viewer"));
        Click(page, "Submit");
        page.WaitForAssertion(() => Assert.Contains("Role Failed to Add", page.Markup), Wait);
        lock (Store) Assert.Equal(3, Store.Roles.Count);

        var detail = RenderInLayout<Roles.Detail>(("Id", "rol_hotel"));
        Click(detail, "Edit");
        detail.InvokeAsync(() => Input(detail, "Name").Change(""));
        // An empty name disables Save Changes and shows the required message, so no request is
        // made.
        detail.WaitForAssertion(() => Assert.True(detail.FindAll("button").Single(b => b.TextContent.Trim() == "Save Changes").HasAttribute("disabled")), Wait);
        Assert.Contains("Name is required!", detail.Markup);
    }

    [Fact]
    public void ViewerCannotChangeUsersOrRoles()
    {
        // Signs in as the viewer with the permissions read:customers and read:role and "[1]" as
        // the second argument.
        SignIn("viewer@example.com", "[1]", "read:customers", "read:role");
        var users = RenderInLayout<AdminUsers.List>();
        users.WaitForAssertion(() => Assert.NotEmpty(Rows(users)), Wait);
        // Without write permission, user pages hide Add User, Edit and Generate Temp Code
        // altogether.
        Assert.DoesNotContain(users.FindAll("button"), b => b.TextContent.Contains("Add User"));
        Assert.DoesNotContain(UserDetail(3).FindAll("button"), b => b.TextContent.Trim() is "Edit" or "Generate Temp Code");

        var roles = RenderInLayout<Roles.List>();
        // The role list keeps Add Role but disables it, while the role detail drops Edit.
        roles.WaitForAssertion(() => Assert.True(roles.FindAll("button").Single(b => b.TextContent.Contains("Add Role")).HasAttribute("disabled")), Wait);
        var role = RenderInLayout<Roles.Detail>(("Id", "rol_viewer"));
        role.WaitForAssertion(() => Assert.Contains("Role Details", role.Markup), Wait);
        Assert.DoesNotContain(role.FindAll("button"), b => b.TextContent.Trim() == "Edit");
    }
}

/// <summary>What a user does on a rendered page: click, type, pick from an autocomplete.</summary>
public static class PageActions
{
    /// <summary>
    /// Finds the first input control whose label text matches exactly. First throws if no label
    /// matches. If the matched control has no input, null is returned and the caller fails when it
    /// uses it.
    /// </summary>
    public static IElement Input(IRenderedComponent<MainLayout> page, string label) =>
        page.FindAll(".mud-input-control").First(c => c.QuerySelector("label")?.TextContent.Trim() == label).QuerySelector("input")!;

    /// <summary>
    /// Only body rows carrying the mud-table-row class are read. Each becomes its whole text, so
    /// assertions match by substring.
    /// </summary>
    public static List<string> Rows(IRenderedComponent<MainLayout> page) =>
        page.FindAll(".mud-table-body tr.mud-table-row").Select(r => r.TextContent).ToList();

    /// <summary>Types into the autocomplete and picks the first suggestion holding the text.</summary>
    public static void Pick(IRenderedComponent<MainLayout> page, string search, string item)
    {
        // The input is focused before text is entered, as a user would do.
        page.InvokeAsync(() => page.Find(".mud-autocomplete input").Focus());
        page.InvokeAsync(() => page.Find(".mud-autocomplete input").Input(search));
        // Suggestions load asynchronously, so the wait holds until an open popover lists an item
        // containing the text. The click then takes the first such item, even if it only contains
        // the text.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".mud-popover-open .mud-list-item"), i => i.TextContent.Contains(item)), AppTestContext.Wait);
        page.InvokeAsync(() => page.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Contains(item)).Click());
    }
}
