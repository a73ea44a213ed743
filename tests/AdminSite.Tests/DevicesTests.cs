/*
 * Drives the device list and detail pages end to end: each test renders a page inside the main
 * layout over the in-process backend, waits for the markup to settle, then checks text, CSS
 * classes and the backend's stored devices. Several tests rewrite a stored device's status, fleet
 * status or settings JSON before rendering, so the page reads the altered data through the real
 * API client. Edits made on the page are checked by reading the store back, and sometimes by
 * rendering the page again. The helpers at the end find rows, inputs, tabs and antenna cards by
 * MudBlazor class names and label text.
 */
using System.Text.Json;
using AdminSite.Features.Devices;
using AdminSite.Features.Devices.Components.Detail.Tabs;
using AdminSite.Features.Devices.Components.Detail.Tabs.Settings;
using AdminSite.Shared;
using AngleSharp.Dom;
using Common.Clients.LinenHub;
using Common.Contracts.Devices;
using Common.Core.Models;
using Common.Core.Models.AppSettings;
using Microsoft.Extensions.DependencyInjection;

namespace AdminSite.Tests;

/// <summary>
/// Starts signed in as the base class's admin with every policy and allowed regions 1 and 2; a test
/// that calls SignIn replaces that user before it renders anything.
/// </summary>
public class DevicesTests : AppTestContext
{
    /// <summary>
    /// Returns the backend's own record, so a property a test sets on it is what the next API call
    /// reads; Single throws when no device, or more than one, has the id.
    /// </summary>
    private global::Backend.Device StoredDevice(int id) => Store.Devices.Single(d => d.Id == id);

    [Fact]
    public void ListShowsEachDeviceWithItsTypeChipAndLink()
    {
        var page = RenderInLayout<List>();
        // The rows arrive asynchronously after the first render, so the count is awaited rather
        // than read at once.
        page.WaitForAssertion(() => Assert.Equal(9, Rows(page).Count), Wait);

        var hub = Rows(page).Single(r => r.TextContent.Contains("Harbour View Hub"));
        Assert.Contains("HVH", hub.TextContent);
        Assert.Contains("Mobile Linen Hub", hub.QuerySelector(".mud-chip")!.TextContent);
        Assert.Equal("devices/1", hub.QuerySelector("a")!.GetAttribute("href"));
        Assert.Contains("MultiSoil", Rows(page).Single(r => r.TextContent.Contains("Harbour View MultiSoil")).TextContent);

        // Switching the current region reloads the list with only region 2's devices, in the order
        // the page shows them.
        page.InvokeAsync(() => Get<AdminSite.Services.IRegionService>().SetCurrentRegionAsync(2));
        page.WaitForAssertion(() => Assert.Equal(["Parkland Hub", "Coastal Hub", "Parkland Compact"], Names(page)), Wait);
    }

    [Fact]
    public void ListSearchesSortsAndPages()
    {
        // Added to region 1 beside the nine devices the list shows by default, giving 12 in all;
        // with ten rows a page, the first page reads "1-10 of 12".
        for (var id = 10; id <= 12; id++)
        {
            Store.Devices.Add(new global::Backend.Device { Id = id, Name = $"Zeta Hub {id}", TypeCode = DeviceType.Linen, RegionId = 1, Location = "ZZZ" });
        }
        var page = RenderInLayout<List>();
        page.WaitForAssertion(() => Assert.Equal(10, Rows(page).Count), Wait);
        Assert.Contains("1-10 of 12", page.Find(".mud-table-pagination").TextContent);

        // The first click on the first sortable header sorts by name ascending (Coastal Hub
        // first), and the second click reverses it (Zeta Hub 12 first).
        page.InvokeAsync(() => page.Find(".sortable-column-header").Click());
        page.WaitForAssertion(() => Assert.Equal("Coastal Hub", Names(page)[0]), Wait);
        page.InvokeAsync(() => page.Find(".sortable-column-header").Click());
        page.WaitForAssertion(() => Assert.Equal("Zeta Hub 12", Names(page)[0]), Wait);

        // The third pagination button moves to the next page; the descending sort still holds
        // there, so page two shows the last two names, rows 11 and 12 of 12.
        page.InvokeAsync(() => page.FindAll(".mud-table-pagination-actions button")[2].Click());
        page.WaitForAssertion(() => Assert.Equal(["Harbour Compact", "Coastal Hub"], Names(page)), Wait);
        Assert.Contains("11-12 of 12", page.Find(".mud-table-pagination").TextContent);

        // The search is only applied on Enter, and the lower-case text still matches the
        // capitalised "Harbour" names.
        var search = page.Find(".mud-toolbar input");
        search.Input("harbour");
        page.InvokeAsync(() => page.Find(".mud-toolbar input").KeyDown("Enter"));
        page.WaitForAssertion(() => Assert.Equal(["Harbour View MultiSoil", "Harbour View Hub", "Harbour Compact"], Names(page)), Wait);
    }

    [Fact]
    public void UnknownDeviceSaysItDoesNotExist()
    {
        // No stored device has id 99.
        var page = RenderInLayout<Detail>(("Id", "99"));
        page.WaitForAssertion(() => Assert.Contains("Device does not exist", page.Markup), Wait);
    }

    [Fact]
    public void HubGeneralTabShowsThePortalStatus()
    {
        // Every caption here comes from the stored portal status, whose timestamps all read 08:30.
        var page = Detail(1);
        Assert.Contains("Harbour View Hub", page.Find(".mud-breadcrumbs").TextContent);
        var text = page.Find(".mud-tabs-panels").TextContent;
        Assert.Contains("Portal is Ready as at 08:30", text);
        Assert.Contains("Kiosk Harbour View Hotel Items: 412 08:30", text);
        Assert.Contains("Right Chute Shut 08:30", text);
        Assert.Contains("Keypad 1 08:30", text);
        Assert.Contains("Soil Code 200 Connected 08:30", text);
        Assert.Contains("Rear 08:30", text);

        // Device 2's stored status is faulty: the header falls back to the last known status, the
        // rear door shows "not ready" with no time, the front door still shows its time, and at
        // least one alert turns red.
        var faulty = Detail(2).Find(".mud-tabs-panels");
        Assert.Contains("Last known status Door fault", faulty.TextContent);
        Assert.Contains("Rear Door not ready", faulty.TextContent);
        Assert.Contains("Front 08:30", faulty.TextContent);
        Assert.DoesNotContain("Rear 08:30", faulty.TextContent);
        Assert.Contains("Clean not ready", faulty.TextContent);
        Assert.NotEmpty(faulty.QuerySelectorAll(".mud-alert-filled-error"));
    }

    [Fact]
    public void KeypadStatusShowsNotReadyAndMissingKeypadsInRed()
    {
        // Round-trips the stored status through the portal status model so only the keypad list
        // changes; a keypad that is ready but not connected must still read "not ready" in red.
        var status = JsonSerializer.Deserialize<PortalStatus>(StoredDevice(3).StatusData!)!;
        status.KeypadStatus = [new KeypadStatus { Connected = false, IsStatusReady = true, StatusTimeCaption = "08:30" }];
        StoredDevice(3).StatusData = JsonSerializer.Serialize(status);
        var keypad = Detail(3).FindAll(".mud-alert").Single(a => a.TextContent.Contains("Keypad"));
        Assert.Equal("Keypad 1 not ready", keypad.TextContent.Trim());
        Assert.Contains("mud-alert-filled-error", keypad.ClassName);

        // With no keypad list at all the keypad component still shows exactly one alert, and it is
        // red.
        status.KeypadStatus = null;
        StoredDevice(3).StatusData = JsonSerializer.Serialize(status);
        var alerts = Detail(3).FindComponents<AdminSite.Features.Devices.Components.Detail.Status.KeypadStatus>().Single().FindAll(".mud-alert");
        Assert.Contains("mud-alert-filled-error", Assert.Single(alerts).ClassName);
    }

    [Fact]
    public void OtherDevicesShowTheFleetStatusAndCopyItsValues()
    {
        var page = Detail(4);
        var text = page.Find(".mud-tabs-panels").TextContent;
        // The labels and values run together in the text content, so each pair is matched as one
        // string; the memory and storage figures are the formatted sizes from the stored fleet
        // status.
        Assert.Contains("FLEET: fleet/multisoil", text);
        Assert.Contains("UUID: 4f1c2a9", text);
        Assert.Contains("CURRENT RELEASE: 2.3.1", text);
        Assert.Contains("LOCAL IP ADDRESS: 192.168.10.21", text);
        Assert.Contains("Memory (~1450 MB/3.8 GB)", text);
        Assert.Contains("Storage (~9.0 GB/28.3 GB)", text);
        Assert.Equal("main Running 2.3.1", string.Join(" ", page.FindAll(".mud-table-body td").Select(td => td.TextContent.Trim())));

        // The first button in the panel copies the fleet slug; bUnit's loose JS interop records
        // the clipboard call, so its argument can be checked.
        page.InvokeAsync(() => page.Find(".mud-tabs-panels button").Click());
        page.WaitForAssertion(() => Assert.Contains("Copied to clipboard successfully.", page.Markup), Wait);
        Assert.Equal("fleet/multisoil", JSInterop.Invocations["navigator.clipboard.writeText"].Single().Arguments[0]);
    }

    [Fact]
    public void ADeviceWithoutAnyReleaseShowsEmptyReleases()
    {
        // Clearing the target release, the running release and the fleet's running release leaves
        // the three labels side by side with nothing between them.
        var status = JsonSerializer.Deserialize<BalenaCloudSDK.Model.Device>(StoredDevice(4).FleetStatusData!)!;
        status.ShouldBeRunningRelease = null;
        status.IsRunningRelease = [];
        status.Fleet![0].RunningRelease = [];
        StoredDevice(4).FleetStatusData = JsonSerializer.Serialize(status);
        Assert.Contains("CURRENT RELEASE: TARGET RELEASE: IS ACTIVE:", Detail(4).Find(".mud-tabs-panels").TextContent);
    }

    [Fact]
    public void GeneralTabsShowADeviceHandedInAfterTheirFirstRender()
    {
        // Renders both general tabs with no device, then hands one in, so they must redraw when
        // the Device parameter changes after the first render; the client is called synchronously
        // because the test body is not async.
        var client = Get<ILinenHubApiClient>();
        var hub = Render<LinenHubGeneral>(p => p.Add(x => x.Device, null));
        hub.Render(p => p.Add(x => x.Device, client.Devices.Get(new GetDeviceRequest { Id = 1 }).GetAwaiter().GetResult()));
        Assert.Contains("Portal is Ready as at 08:30", hub.Markup);

        var device = Render<DeviceGeneral>(p => p.Add(x => x.Device, null));
        device.Render(p => p.Add(x => x.Device, client.Devices.GetStatus(new GetDeviceStatusRequest { Id = 4 }).GetAwaiter().GetResult()));
        Assert.Contains("Memory (~1450 MB/3.8 GB)", device.Markup);
    }

    [Fact]
    public void CopyingAMissingValueSaysNothingToCopy()
    {
        var status = JsonSerializer.Deserialize<BalenaCloudSDK.Model.Device>(StoredDevice(7).FleetStatusData!)!;
        // The replacement fleet entry has no slug, so the first copy button has no value to write.
        status.Fleet = [new BalenaCloudSDK.Model.Application { RunningRelease = [new BalenaCloudSDK.Model.Release()] }];
        StoredDevice(7).FleetStatusData = JsonSerializer.Serialize(status);
        var page = Detail(7);
        // The stored device note appears in the page's text area.
        Assert.Contains("Power cut reported", page.Find("textarea").TextContent);

        page.InvokeAsync(() => page.Find(".mud-tabs-panels button").Click());
        page.WaitForAssertion(() => Assert.Contains("Nothing to copy to clipboard.", page.Markup), Wait);
        Assert.Empty(JSInterop.Invocations["navigator.clipboard.writeText"]);
    }

    [Fact]
    public void MissingFleetStatusShowsTheDeviceAsMissing()
    {
        // With no fleet status the detail page shows the same message it shows for an unknown id.
        StoredDevice(8).FleetStatusData = null;
        var page = RenderInLayout<Detail>(("Id", "8"));
        page.WaitForAssertion(() => Assert.Contains("Device does not exist", page.Markup), Wait);
    }

    [Fact]
    public void RecentEventsTabListsTheDevicesEvents()
    {
        var page = Detail(6);
        OpenTab(page, "Recent Events");
        // Device 6 has three events whose captions name it and its customer; device 4 has none.
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".mud-treeview-item-content").Count(i => i.TextContent.Contains("Coastal Hub - (CRT) Coastal Retreat"))), Wait);
        Assert.Contains("No recent events", OpenTab(Detail(4), "Recent Events").Markup);
    }

    [Fact]
    public void GeneralSettingsEditsAndSavesTheDevice()
    {
        var page = OpenTab(Detail(1), "Device Settings");
        // Settings start read-only; only the Edit button unlocks them.
        Assert.True(Input(page, "Portal Name").HasAttribute("readonly"));
        Assert.Equal("CAM-1001-A", Input(page, "Camera Serial Front").GetAttribute("value"));

        Click(page, "Edit");
        // Change raises the input's change event on the renderer's dispatcher, so the bound model
        // updates as it would from a user.
        page.InvokeAsync(() => Input(page, "Portal Name").Change("Harbour View North"));
        page.InvokeAsync(() => Input(page, "Phone Number").Change("03 9999 0001"));
        Click(page, "Save Changes");

        page.WaitForAssertion(() => Assert.Contains("Portal updated successfully.", page.Markup), Wait);
        // The save goes through the API into the store.
        Assert.Equal(("Harbour View North", "03 9999 0001"), (StoredDevice(1).Name, StoredDevice(1).Phone));
        // After a successful save the card goes back to read-only, shown by its single Edit
        // action.
        page.WaitForAssertion(() => Assert.Equal("Edit", page.Find(".mud-card-actions button").TextContent.Trim()), Wait);
        Assert.Equal("Harbour View North", Detail(1).Find("h5").TextContent);
    }

    [Fact]
    public void GeneralSettingsShowsTheServersErrorsAndReloadsTheDevice()
    {
        var page = OpenTab(Detail(1), "Device Settings");
        Click(page, "Edit");
        // An empty name and a latitude outside -90 to 90 are both sent; the messages shown are the
        // ones the server returns.
        page.InvokeAsync(() => Input(page, "Portal Name").Change(""));
        page.InvokeAsync(() => Input(page, "GPS Latitude").Change("-120"));
        Click(page, "Save Changes");

        page.WaitForAssertion(() => Assert.Contains("Name is required", page.Markup), Wait);
        Assert.Contains("Latitude must be between -90 and 90", page.Markup);
        // The rejected save leaves the stored name untouched, and the field is refilled from a
        // reload of the device.
        Assert.Equal("Harbour View Hub", StoredDevice(1).Name);
        page.WaitForAssertion(() => Assert.Equal("Harbour View Hub", Input(page, "Portal Name").GetAttribute("value")), Wait);
    }

    [Fact]
    public void LinenStationSettingsEditAntennasAndSave()
    {
        var page = OpenTab(Detail(5), "Device Settings");
        page.WaitForAssertion(() => Assert.Equal("Riverside Station", Input(page, "Device Name").GetAttribute("value")), Wait);
        Assert.Equal("30", Input(page, "Door Timeout").GetAttribute("value"));
        Assert.Equal(["Rfid Antenna 1", "Rfid Antenna 2"], AntennaHeaders(page));
        // Add Antenna appears only in edit mode.
        Assert.Empty(page.FindAll("button").Where(b => b.TextContent.Contains("Add Antenna")));

        Click(page, "Edit");
        page.InvokeAsync(() => Input(page, "Door Timeout").Change("45"));
        Click(page, "Add Antenna");
        page.WaitForAssertion(() => Assert.Equal(3, AntennaHeaders(page).Count), Wait);
        // Removes Rfid Antenna 2 through its header button; Rfid Antenna 1 has no such button, so
        // the first antenna cannot be removed.
        page.InvokeAsync(() => page.FindAll(".mud-card-header").First(h => h.TextContent.Contains("Rfid Antenna 2")).QuerySelector("button")!.Click());
        page.WaitForAssertion(() => Assert.Equal(2, AntennaHeaders(page).Count), Wait);
        Assert.Null(page.FindAll(".mud-card-header").First(h => h.TextContent.Contains("Rfid Antenna 1")).QuerySelector("button"));
        Click(page, "Save Changes");

        page.WaitForAssertion(() => Assert.Contains("Portal updated successfully.", page.Markup), Wait);
        // Linen station settings are stored wrapped in an AppSettings section.
        var saved = JsonSerializer.Deserialize<LinenStationAppSettings>(StoredDevice(5).SettingsData!)!.AppSettings!;
        Assert.Equal(45, saved.MoxaSettings.DoorTimeout);
        // After adding a third antenna and removing the second, the saved list holds the first
        // antenna's port 1 and the new antenna's port 0.
        Assert.Equal([1, 0], saved.RfidSettings.Antennas.Select(a => a.PortNumber));
        var reread = OpenTab(Detail(5), "Device Settings");
        reread.WaitForAssertion(() => Assert.Equal("45", Input(reread, "Door Timeout").GetAttribute("value")), Wait);
    }

    [Fact]
    public void MultiSoilSettingsEditAndSave()
    {
        var page = OpenTab(Detail(4), "Device Settings");
        page.WaitForAssertion(() => Assert.Equal("http://192.168.10.5:9095", Input(page, "Grpc Address").GetAttribute("value")), Wait);

        Click(page, "Edit");
        page.InvokeAsync(() => Input(page, "Update Frequency Minutes").Change("30"));
        // "Default" is the label of the default log level field in the logging section.
        page.InvokeAsync(() => Input(page, "Default").Change("Debug"));
        Click(page, "Save Changes");

        page.WaitForAssertion(() => Assert.Contains("Portal updated successfully.", page.Markup), Wait);
        var saved = JsonSerializer.Deserialize<MultiSoilAppSettings>(StoredDevice(4).SettingsData!)!;
        Assert.Equal((30, "Debug"), (saved.AppSettings!.UpdateFrequencyMinutes, saved.Logging.LogLevel!.Default));
        page.WaitForAssertion(() => Assert.True(Input(page, "Default").HasAttribute("readonly")), Wait);
    }

    [Fact]
    public void MultiSoilSettingsWithoutALoggingSectionKeepTheSpinner()
    {
        var settings = JsonSerializer.Deserialize<MultiSoilAppSettings>(StoredDevice(4).SettingsData!)!;
        // Clearing the logging section leaves the MultiSoil tab with nothing to bind its log level
        // field to.
        settings.Logging = null!;
        StoredDevice(4).SettingsData = JsonSerializer.Serialize(settings);
        var page = OpenTab(Detail(4), "Device Settings");
        // The first render shows the spinner before the settings arrive; the next follows their load.
        var tab = page.FindComponent<MultiSoilSettings>();
        // Waiting for a second render makes sure the load has finished before the spinner is
        // checked, so the spinner seen is not just the first render's.
        tab.WaitForState(() => tab.RenderCount > 1, Wait);
        Assert.NotNull(tab.Find(".mud-progress-circular"));
    }

    [Fact]
    public void SettingsThatFailToSaveSaySo()
    {
        // Covers both the MultiSoil (4) and the linen station (5) settings forms.
        foreach (var id in new[] { 4, 5 })
        {
            var page = OpenTab(Detail(id), "Device Settings");
            page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".mud-card-actions button")), Wait);
            Click(page, "Edit");
            // Removing the stored device after Edit makes the next save fail on the server.
            Store.Devices.Remove(StoredDevice(id));
            Click(page, "Save Changes");
            page.WaitForAssertion(() => Assert.Contains("Failed to update Portal details.", page.Markup), Wait);
        }
    }

    [Fact]
    public void ViewerSeesTheSettingsWithoutEditActions()
    {
        // The viewer holds only read:devices and region 1; the loop covers a hub, a MultiSoil
        // device and a linen station.
        SignIn("viewer@example.com", "[1]", "read:devices");
        foreach (var id in new[] { 1, 4, 5 })
        {
            var page = OpenTab(Detail(id), "Device Settings");
            page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".mud-tabs-panels input[type=text]")), Wait);
            Assert.All(page.FindAll(".mud-tabs-panels input[type=text]"), i => Assert.True(i.HasAttribute("readonly")));
            Assert.Empty(page.FindAll(".mud-tabs-panels button").Where(b => b.TextContent.Trim() is "Edit" or "Save Changes"));
        }
    }

    private IRenderedComponent<MainLayout> Detail(int id)
    {
        // Skeletons show until the device has loaded, so their absence marks a page ready for
        // assertions.
        var page = RenderInLayout<Detail>(("Id", id.ToString()));
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".mud-skeleton")), Wait);
        return page;
    }

    private static IRenderedComponent<MainLayout> OpenTab(IRenderedComponent<MainLayout> page, string title)
    {
        // Tabs are matched on their trimmed title, and the wait holds until that tab becomes the
        // active one.
        page.InvokeAsync(() => page.FindAll(".mud-tab").First(t => t.TextContent.Trim() == title).Click());
        page.WaitForAssertion(() => Assert.Equal(title, page.Find(".mud-tab-active").TextContent.Trim()), Wait);
        return page;
    }

    /// <summary>
    /// Matches the label text exactly; First throws when no control has that label.
    /// </summary>
    private static IElement Input(IRenderedComponent<MainLayout> page, string label) =>
        page.FindAll(".mud-input-control").First(c => c.QuerySelector("label")?.TextContent == label).QuerySelector("input")!;

    /// <summary>
    /// Only body data rows, so header and pagination rows are never counted.
    /// </summary>
    private static List<IElement> Rows(IRenderedComponent<MainLayout> page) => page.FindAll(".mud-table-body tr.mud-table-row").ToList();

    /// <summary>
    /// The first cell of each row, which holds the device name.
    /// </summary>
    private static List<string> Names(IRenderedComponent<MainLayout> page) => Rows(page).Select(r => r.QuerySelector("td")!.TextContent.Trim()).ToList();

    /// <summary>
    /// Other cards share the card header class, so only headers starting with "Rfid Antenna" are
    /// kept.
    /// </summary>
    private static List<string> AntennaHeaders(IRenderedComponent<MainLayout> page) =>
        page.FindAll(".mud-card-header").Select(h => h.TextContent.Trim()).Where(t => t.StartsWith("Rfid Antenna")).ToList();
}
