using AdminSite.Features.Profile;
using AdminSite.Shared;
using Common.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;
using Notifications = AdminSite.Features.Notifications;
using static AdminSite.Tests.PageActions;

namespace AdminSite.Tests;

public class NotificationsProfileTests : AppTestContext
{
    public NotificationsProfileTests()
    {
        // The profile routes name the caller by the bearer token, as the app's token handler sends it.
        SendTokenOf("admin@example.com");
    }

    private global::Backend.Notification? StoredNotification(string name)
    {
        lock (Store) return Store.Notifications.SingleOrDefault(n => n.Name == name);
    }

    private string Uri => Get<NavigationManager>().Uri;

    private IRenderedComponent<MainLayout> OpenAddDialog()
    {
        var page = RenderInLayout<Notifications.List>();
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".mud-table-body tr.mud-table-row").Count), Wait);
        Click(page, "Add Notification");
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".mud-dialog")), Wait);
        return page;
    }

    private IRenderedComponent<MainLayout> Detail(int id)
    {
        var page = RenderInLayout<Notifications.Detail>(("Id", id.ToString()));
        page.WaitForAssertion(() => Assert.Contains("mud-tabs", page.Markup), Wait);
        return page;
    }

    private IRenderedComponent<MainLayout> Profile()
    {
        var page = RenderInLayout<Profile>();
        page.WaitForAssertion(() => Assert.Contains("User Details", page.Markup), Wait);
        return page;
    }

    [Fact]
    public void AddNotificationCreatesOneAndOpensIt()
    {
        var page = OpenAddDialog();
        Assert.Contains("Sent when a portal stops reporting its status", page.Find(".mud-table-body").TextContent);
        page.InvokeAsync(() => Input(page, "Notification Name").Change("Door left open"));
        page.InvokeAsync(() => Input(page, "Notification Description").Change("Sent when a door stays open"));
        page.InvokeAsync(() => page.FindComponent<MudSelect<NotificationType>>().Instance.ValueChanged.InvokeAsync(NotificationType.Customer));
        Click(page, "Submit");

        page.WaitForAssertion(() => Assert.Contains("Notification Added Successfully", page.Markup), Wait);
        var added = StoredNotification("Door left open")!;
        Assert.Equal(("Sent when a door stays open", NotificationType.Customer), (added.Description, added.Type));
        page.WaitForAssertion(() => Assert.EndsWith($"notifications/{added.Id}", Uri), Wait);
    }

    [Fact]
    public void AddNotificationWithoutANameIsRefused()
    {
        var page = OpenAddDialog();
        page.InvokeAsync(() => Input(page, "Notification Description").Change("No name"));
        Click(page, "Submit");

        page.WaitForAssertion(() => Assert.Contains("Notification Failed to Add", page.Markup), Wait);
        lock (Store) Assert.Equal(3, Store.Notifications.Count);
    }

    [Fact]
    public void NotificationDetailEditsSavesAndDeletes()
    {
        var page = Detail(2);
        Assert.Equal("Stock low", page.Find("h5").TextContent);
        Click(page, "Edit");
        page.InvokeAsync(() => Input(page, "Name").Change("Stock very low"));
        page.WaitForAssertion(() => Assert.True(page.FindComponent<MudForm>().Instance.IsValid), Wait);
        Click(page, "Save Changes");
        page.WaitForAssertion(() => Assert.NotNull(StoredNotification("Stock very low")), Wait);
        Assert.Equal("Stock very low", Detail(2).Find("h5").TextContent);

        Click(page, "Delete");
        page.WaitForAssertion(() => Assert.Contains("Are you sure you want to delete this notification?", page.Markup), Wait);
        Click(page, "Yes");
        page.WaitForAssertion(() => Assert.EndsWith("/notifications", Uri), Wait);
        Assert.Null(StoredNotification("Stock very low"));
        lock (Store) Assert.DoesNotContain(2, Store.Users.Single(u => u.Id == 2).NotificationIds);

        var unknown = RenderInLayout<Notifications.Detail>(("Id", "99"));
        unknown.WaitForAssertion(() => Assert.Contains("not found", unknown.Markup), Wait);
    }

    [Fact]
    public void ProfileShowsAndSavesTheSignedInUsersDetailsAndNotifications()
    {
        var page = Profile();
        Assert.Equal("Alex Admin", page.Find("h5").TextContent);
        Assert.Equal("admin@example.com", Input(page, "Email").GetAttribute("value"));
        Assert.Equal(["Portal offline", "Stock low"], page.FindAll(".mud-chip").Select(c => c.TextContent.Trim()));

        Click(page, "Edit");
        page.InvokeAsync(() => Input(page, "First Name").Change("Alexandra"));
        Pick(page, "Invoice", "Invoice ready");
        Click(page, "Save Changes");

        page.WaitForAssertion(() => Assert.Contains("Profile Updated Successfully", page.Markup), Wait);
        lock (Store)
        {
            var user = Store.Users.Single(u => u.Id == 2);
            Assert.Equal("Alexandra", user.FirstName);
            Assert.Equal([1, 2, 3], user.NotificationIds);
        }
        Assert.Equal(3, Profile().FindAll(".mud-chip").Count);
    }

    [Fact]
    public void ProfileRefusesAnInvalidMobile()
    {
        var page = Profile();
        Click(page, "Edit");
        page.InvokeAsync(() => Input(page, "Mobile Phone").Input("04x"));
        page.WaitForAssertion(() => Assert.True(page.FindAll("button").Single(b => b.TextContent.Trim() == "Save Changes").HasAttribute("disabled")), Wait);
        Assert.Contains("mud-input-error", page.Markup);
    }

    [Fact]
    public void ProfileIsForUsersWithTheHotelAndAdminRoles()
    {
        SignIn("viewer@example.com", "[1]", "read:notifications");
        var refused = RouteToProfile();
        refused.WaitForAssertion(() => Assert.Contains("Refused", refused.Find(".mud-main-content").TextContent), Wait);

        SignIn("admin@example.com", "[1,2]", AllPolicies);
        Auth.SetRoles("Hotel", "Admin");
        var page = RouteToProfile();
        page.WaitForAssertion(() => Assert.Contains("Alex Admin", page.Find(".mud-main-content h5").TextContent), Wait);
    }

    /// <summary>Routes to the profile page as App's AuthorizeRouteView does.</summary>
    private IRenderedComponent<AuthorizeRouteView> RouteToProfile() => Render<AuthorizeRouteView>(p => p
        .Add(x => x.RouteData, new RouteData(typeof(Profile), new Dictionary<string, object?>()))
        .Add(x => x.DefaultLayout, typeof(MainLayout))
        .Add(x => x.NotAuthorized, _ => b => b.AddContent(0, "Refused")));

    [Fact]
    public void ViewerCannotAddEditOrDeleteNotifications()
    {
        SignIn("viewer@example.com", "[1]", "read:notifications");
        var list = RenderInLayout<Notifications.List>();
        list.WaitForAssertion(() => Assert.Equal(3, list.FindAll(".mud-table-body tr.mud-table-row").Count), Wait);
        Assert.DoesNotContain(list.FindAll("button"), b => b.TextContent.Contains("Add Notification"));
        Assert.DoesNotContain(Detail(1).FindAll("button"), b => b.TextContent.Trim() is "Edit" or "Delete" or "Save Changes");
    }
}
