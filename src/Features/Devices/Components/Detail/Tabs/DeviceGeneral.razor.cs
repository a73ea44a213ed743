/*
 * Shows one device's details and usage as a MudBlazor card, with the render tree built by hand in
 * code instead of Razor markup. OnParametersSet turns the raw Device values into cached fields:
 * percentages, GB strings, uptime text and target release. BuildRenderTree and its render methods
 * read those fields and also read Device directly. Small static helpers wrap the grid, item, text,
 * icon and table-cell components. Copy buttons write to the browser clipboard through JS interop
 * and report the result with a snackbar. While Device is null, nothing is rendered.
 */
using AdminSite.Services;
using BalenaCloudSDK.Model;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Microsoft.JSInterop;

namespace AdminSite.Features.Devices.Components.Detail.Tabs;

#region Blazor Components
// ReSharper disable UnusedAutoPropertyAccessor.Global
// ReSharper disable once UnusedType.Global
[Authorize]
#endregion
// ReSharper disable once ClassWithVirtualMembersNeverInherited.Global
public class DeviceGeneral : ComponentBase
{
    /// <summary>
    /// MudBlazor icon constants, passed as the Icon parameter to MudIcon and MudIconButton.
    /// </summary>
    private const string CopyIcon = Icons.Material.Filled.ContentCopy;
    private const string CheckIcon = Icons.Material.Filled.Check;
    private const string CloseIcon = Icons.Material.Filled.Close;
    private const string PushPinIcon = Icons.Material.Filled.PushPin;

    /// <summary>
    /// Cached CPU load, filled in by OnParametersSet and read during rendering as both the bar
    /// value and the label number.
    /// </summary>
    private double _cpuUsage;

    private double _temperature;
    /// <summary>
    /// Percentages from 0 to 100 that drive the memory and storage progress bars; they are 0 when
    /// the total is missing or zero.
    /// </summary>
    private double _memory;
    /// <summary>
    /// GB strings formatted with one decimal, such as "2.0", so the labels need no formatting of
    /// their own.
    /// </summary>
    private string _memoryTotalGb = "";
    private double _storage;
    private string _storageUsageGb = "";
    private string _storageTotalGb = "";
    /// <summary>
    /// Time since the last connectivity event as display text, either "N days" or "N hrs".
    /// </summary>
    private string _lastConnectivityEvent = "";
    /// <summary>
    /// True only when the device has a release of its own pinned; the target release line then
    /// shows a push-pin icon.
    /// </summary>
    private bool _shouldBeRunningReleaseFlag;
    private string _shouldBeRunningRelease = "";

    #region Blazor Injections
    // ReSharper disable once InconsistentNaming
    [Inject] public required ISnackbar Snackbar { get; set; }

    // ReSharper disable once InconsistentNaming
    [Inject] public required IJSRuntime JSRuntime { get; set; }
    #endregion

    #region Blazor Parameters
    /// <summary>
    /// The device being shown; while it is null, the component renders nothing.
    /// </summary>
    [Parameter] public Device? Device { get; set; }
    #endregion

    protected override void OnParametersSet()
    {
        // This runs on every parameter set, so the cached usage, release and uptime fields follow
        // a Device that is passed in after the first render. While Device is null, every field
        // keeps its value.
        if (Device is null) return;

        // Missing readings become 0, so the bars render empty instead of failing.
        _cpuUsage = Device.CpuUsage ?? 0;
        _temperature = Device.CpuTemp ?? 0;

        // A pinned release on the device wins over the fleet's release. If the pinned entry has no
        // Version, the target text keeps whatever value it had before.
        if (Device.ShouldBeRunningRelease?.Count > 0)
        {
            _shouldBeRunningReleaseFlag = true;
            
            if (Device.ShouldBeRunningRelease[0].Version is not null)
            {
                _shouldBeRunningRelease = Device.ShouldBeRunningRelease[0].Version!;
            }
        }
        else
        {
            _shouldBeRunningReleaseFlag = false;

            if (Device.Fleet?.Count > 0 )
            {
                // Falls back to the version of the fleet's first running release, or to an empty
                // string if there is none. If there is no fleet at all, the earlier value stays.
                _shouldBeRunningRelease = Device.Fleet[0].RunningRelease?.FirstOrDefault()?.Version ?? "";
            }
        }

        #region MEMORY
        // The maths is done in decimal and the result converted to double at the end. For example,
        // 512 used of 2048 gives 25 percent and a total of "2.0" GB. The total > 0 check avoids a
        // decimal divide by zero, which would throw.
        var memoryUsage = (decimal)(Device.MemoryUsage ?? 0);
        var memoryTotal = (decimal)(Device.MemoryTotal ?? 0);
        _memory = memoryTotal > 0 ? (double)(memoryUsage / memoryTotal * 100) : 0; //used to display progress bar percentages
        var memoryTotalGb = memoryTotal / 1024; //convert mb to gb
        _memoryTotalGb = memoryTotalGb.ToString("0.0"); //format to 1 decimal place
        #endregion //MEMORY

        #region STORAGE
        // Same method as memory, but both usage and total are turned into GB: 30720 of 61440 gives
        // 50 percent, shown as "30.0" and "60.0".
        var storageUsage = (decimal)(Device.StorageUsage ?? 0);
        var storageTotal = (decimal)(Device.StorageTotal ?? 0);
        _storage = storageTotal > 0 ? (double)(storageUsage / storageTotal * 100) : 0;
        var storageUsageGb = storageUsage / 1024;
        var storageTotalGb = storageTotal / 1024;
        _storageUsageGb = storageUsageGb.ToString("0.0");
        _storageTotalGb = storageTotalGb.ToString("0.0");
        #endregion //STORAGE

        #region LAST ORIGIN
        #region LAST ONLINE FOR CALCULATION
        // If LastConnectivityEvent is null, both spans are null, the comparison is false and the
        // text becomes "0 hrs". Casting to int cuts off the fraction: 30 hours gives TotalDays
        // 1.25, shown as "1 days", and exactly 24 hours still shows "24 hrs".
        var totalTimeHours = (DateTime.Now - Device.LastConnectivityEvent)?.TotalHours;
        var totalTimeDays = (DateTime.Now - Device.LastConnectivityEvent)?.TotalDays;
        _lastConnectivityEvent = totalTimeHours > 24 ? $"{(int)(totalTimeDays ?? 0)} days" : $"{(int)(totalTimeHours ?? 0)} hrs";
        #endregion //LAST ONLINE FOR CALCULATION
        #endregion //LAST ORIGIN
    }

    /// <summary>
    /// Each RenderFragment lambda gets its own builder, so sequence numbers inside nested fragments
    /// start again from 0 while outer calls use fixed numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Device is null) return;

        builder.OpenComponent<MudCard>(0);
        builder.AddComponentParameter(1, "Elevation", 25);
        // The card body holds three parts in order: a header, the detail grids from RenderDetails,
        // and the usage section from RenderUsage.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardHeader>(3);
            card.AddComponentParameter(4, "CardHeaderContent", (RenderFragment)(header =>
                AddText(header, 0, text => text.AddContent(0, "Device Details"))));
            card.CloseComponent();

            card.OpenComponent<MudCardContent>(9);
            card.AddComponentParameter(10, "ChildContent", (RenderFragment)RenderDetails);
            card.CloseComponent();

            card.OpenComponent<MudCardContent>(194);
            card.AddComponentParameter(195, "ChildContent", (RenderFragment)RenderUsage);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderDetails(RenderTreeBuilder content)
    {
        // The copy button gets a lambda, so the slug is read when the button is clicked, not when
        // the card is rendered.
        AddGrid(content, 11, null, grid =>
            AddItem(grid, 0, 12, item => AddText(item, 0, text =>
            {
                text.AddContent(0, "FLEET: ");
                text.AddContent(1, Device?.Fleet?[0]?.Slug);
                text.AddContent(2, " ");
                AddCopyButton(text, 3, () => Device?.Fleet?[0]?.Slug);
            })));

        AddGrid(content, 28, "mt-4", grid =>
        {
            AddItem(grid, 0, 3, item => AddText(item, 0, text =>
            {
                text.AddContent(0, "STATUS: ");
                AddIcon(text, 1, CheckIcon, "Check", Color.Success);
                text.AddContent(2, " ");
                text.AddContent(3, Device?.ApiHeartbeatState);
            }));
            AddItem(grid, 1, 3, item => AddText(item, 0, text =>
            {
                text.AddContent(0, "UUID: ");
                // Only the first seven characters of the UUID are shown, but the copy button
                // copies the full value.
                text.AddContent(1, Device?.Uuid?.Substring(0, 7));
                text.AddContent(2, " ");
                AddCopyButton(text, 3, () => Device?.Uuid);
            }));
            AddItem(grid, 2, 3, item => AddText(item, 0, text =>
            {
                text.AddContent(0, "ONLINE FOR: ");
                // Uses the text cached in OnParametersSet, so it changes only when parameters are
                // set again, not on every re-render.
                text.AddContent(1, _lastConnectivityEvent);
            }));
            AddItem(grid, 3, 3, item => AddText(item, 0, text =>
            {
                text.AddContent(0, "OS VARIANT: ");
                text.AddContent(1, Device?.OsVariant);
            }));
        });

        AddGrid(content, 78, "mt-4", grid =>
        {
            AddItem(grid, 0, 3, item => AddText(item, 0, text =>
            {
                text.AddContent(0, "SUPERVISOR VERSION: ");
                text.AddContent(1, Device?.SupervisorVersion);
            }));
            AddItem(grid, 1, 3, item => AddText(item, 0, text =>
            {
                text.AddContent(0, "CURRENT RELEASE: ");
                text.AddContent(1, Device?.IsRunningRelease?.FirstOrDefault()?.Version);
            }));
            AddItem(grid, 2, 3, item => AddText(item, 0, text =>
            {
                text.AddContent(0, "TARGET RELEASE: ");
                text.AddContent(1, _shouldBeRunningRelease);
                // The push pin marks a release pinned to this device, as opposed to one taken from
                // the fleet.
                if (_shouldBeRunningReleaseFlag)
                {
                    text.AddContent(2, " ");
                    AddIcon(text, 3, PushPinIcon, "PushPin", Color.Dark);
                }
            }));
            // The IS ACTIVE cell is handed off to RenderIsActive because it picks its icon and
            // color from a value.
            AddItem(grid, 3, 3, RenderIsActive);
        });

        AddGrid(content, 138, null, grid =>
        {
            AddItem(grid, 0, 3, item => AddText(item, 0, text =>
            {
                text.AddContent(0, "LOCAL IP ADDRESS: ");
                text.AddContent(1, Device?.IpAddress);
                text.AddContent(2, " ");
                AddCopyButton(text, 3, () => Device?.IpAddress);
            }));
            AddItem(grid, 1, 3, item => AddText(item, 0, text =>
            {
                text.AddContent(0, "PUBLIC IP ADDRESS: ");
                text.AddContent(1, Device?.PublicAddress);
                text.AddContent(2, " ");
                AddCopyButton(text, 3, () => Device?.PublicAddress);
            }));
            AddItem(grid, 2, 3, item => AddText(item, 0, text =>
            {
                text.AddContent(0, "MAC ADDRESS: ");
                text.AddContent(1, Device?.MacAddress);
            }));
        });

        // A read-only outlined field showing four lines. ValueChanged writes straight back to Note
        // on the Device parameter object. The ! is backed by the early return in BuildRenderTree.
        AddGrid(content, 179, null, grid =>
            AddItem(grid, 0, 12, item =>
            {
                item.OpenComponent<MudTextField<string>>(0);
                item.AddComponentParameter(1, "Label", "Notes");
                item.AddComponentParameter(2, "ReadOnly", true);
                item.AddComponentParameter(3, "Variant", Variant.Outlined);
                item.AddComponentParameter(4, "Lines", 4);
                item.AddComponentParameter(6, "Value", Device!.Note);
                item.AddComponentParameter(7, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => Device!.Note = value));
                item.CloseComponent();
            }));
    }

    /// <summary>
    /// Shows a green check when active and a red close icon otherwise; a missing IsActive counts as
    /// inactive.
    /// </summary>
    private void RenderIsActive(RenderTreeBuilder builder)
    {
        var isActive = Device?.IsActive ?? false;

        AddText(builder, 0, text =>
        {
            text.AddContent(0, "IS ACTIVE: ");
            AddIcon(text, 1, isActive ? CheckIcon : CloseIcon, "Check", isActive ? Color.Success : Color.Error);
        });
    }

    /// <summary>
    /// Two columns that each take half the width on md and up: on the left a table of installed
    /// images, on the right four usage bars.
    /// </summary>
    private void RenderUsage(RenderTreeBuilder content)
    {
        AddGrid(content, 196, null, grid =>
        {
            AddItem(grid, 0, 6, item =>
            {
                // The table rows come from ImagesInstalled, laid out by the header fragment and
                // the row template below.
                item.OpenComponent<MudTable<ImageInstalled>>(0);
                item.AddComponentParameter(1, "Items", Device?.ImagesInstalled);
                item.AddComponentParameter(2, "HeaderContent", (RenderFragment)RenderImageHeader);
                item.AddComponentParameter(3, "RowTemplate", (RenderFragment<ImageInstalled>)RenderImageRow);
                item.CloseComponent();
            });
            AddItem(grid, 1, 6, item =>
            {
                // These read the fields cached in OnParametersSet, but the memory label reads
                // MemoryUsage from Device directly, in MB.
                AddUsageBar(item, 0, null, $"CPU (~{_cpuUsage}%)", _cpuUsage);
                AddUsageBar(item, 1, "mt-2", $"Temperature (~{_temperature}°C)", _temperature);
                AddUsageBar(item, 2, "mt-2", $"Memory (~{Device?.MemoryUsage} MB/{_memoryTotalGb} GB)", _memory);
                AddUsageBar(item, 3, "mt-2", $"Storage (~{_storageUsageGb} GB/{_storageTotalGb} GB)", _storage);
            });
        });
    }

    private static void RenderImageHeader(RenderTreeBuilder header)
    {
        AddHeaderCell(header, 0, "Service");
        AddHeaderCell(header, 1, "Status");
        AddHeaderCell(header, 2, "Release");
    }

    /// <summary>
    /// Returns one row fragment per image: a colored service tag followed by status and release
    /// cells.
    /// </summary>
    private RenderFragment RenderImageRow(ImageInstalled image) => row =>
    {
        row.OpenComponent<MudTd>(0);
        row.AddComponentParameter(1, "DataLabel", "Service");
        row.AddComponentParameter(2, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenElement(0, "div");
            cell.AddAttribute(1, "class", "tag");
            // A new random color is made on every render, so a tag's color changes each time the
            // row re-renders.
            cell.AddAttribute(2, "style", $"background-color: {GetRandomColorCode()}; color: white");
            cell.AddContent(3, image?.Images?[0]?.IsABuildOfService?[0]?.ServiceName);
            cell.CloseElement();
        }));
        row.CloseComponent();

        AddDataCell(row, 3, "Status", image?.Status);
        AddDataCell(row, 4, "Release", image?.IsProvidedByRelease?[0]?.Version);
    };

    /// <summary>
    /// Its sequence sets where the cell sits in the header; the component parameters use their own
    /// fixed numbers.
    /// </summary>
    private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string title)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, title)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The value goes in as object, so a string, a number or null can share one cell helper.
    /// </summary>
    private static void AddDataCell(RenderTreeBuilder builder, int sequence, string dataLabel, object? value)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(1, "DataLabel", dataLabel);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Class is added only when it is given, so the grid otherwise keeps MudGrid's default spacing.
    /// </summary>
    private static void AddGrid(RenderTreeBuilder builder, int sequence, string? cssClass, RenderFragment content)
    {
        builder.OpenComponent<MudGrid>(sequence);
        if (cssClass is not null)
        {
            builder.AddComponentParameter(1, "Class", cssClass);
        }
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Full width (12 of 12 columns) on xs; md sets the width from md up, so 3 fits four items per
    /// row and 6 fits two.
    /// </summary>
    private static void AddItem(RenderTreeBuilder builder, int sequence, int md, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "md", md);
        builder.AddComponentParameter(3, "ChildContent", content);
        builder.CloseComponent();
    }

    private static void AddText(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenComponent<MudText>(sequence);
        builder.AddComponentParameter(1, "ChildContent", content);
        builder.CloseComponent();
    }

    private static void AddIcon(RenderTreeBuilder builder, int sequence, string icon, string title, Color color)
    {
        builder.OpenComponent<MudIcon>(sequence);
        builder.AddComponentParameter(1, "Icon", icon);
        builder.AddComponentParameter(2, "Title", title);
        builder.AddComponentParameter(3, "Color", color);
        builder.CloseComponent();
    }

    /// <summary>
    /// The text to copy is fetched when the button is clicked, through the delegate, and then
    /// passed to CopyToClipboard.
    /// </summary>
    private void AddCopyButton(RenderTreeBuilder builder, int sequence, Func<string?> textToCopy)
    {
        builder.OpenComponent<MudIconButton>(sequence);
        builder.AddComponentParameter(1, "Icon", CopyIcon);
        builder.AddComponentParameter(2, "Size", Size.Small);
        builder.AddComponentParameter(3, "Color", Color.Dark);
        builder.AddComponentParameter(4, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyToClipboard(textToCopy())));
        builder.CloseComponent();
    }

    /// <summary>
    /// Puts a small label above a large rounded progress bar; the same value sets both the fill and
    /// the color. Temperature goes in as its raw °C number, so 60°C fills 60 and shows as Warning.
    /// </summary>
    private void AddUsageBar(RenderTreeBuilder builder, int sequence, string? cssClass, string label, double value)
    {
        AddGrid(builder, sequence, cssClass, grid =>
            AddItem(grid, 0, 12, item =>
            {
                item.OpenComponent<MudText>(0);
                item.AddComponentParameter(1, "Style", "font-size: small;");
                item.AddComponentParameter(2, "Class", "mb-2");
                item.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
                item.CloseComponent();

                item.OpenComponent<MudProgressLinear>(4);
                item.AddComponentParameter(5, "Color", GetProgressColorClass(value));
                item.AddComponentParameter(6, "Rounded", true);
                item.AddComponentParameter(7, "Size", Size.Large);
                item.AddComponentParameter(8, "Value", value);
                item.CloseComponent();
            }));
    }

    /// <summary>
    /// Null, empty or whitespace text shows an error snackbar and makes no JS call. Otherwise it
    /// calls the browser's navigator.clipboard.writeText. The success snackbar appears only after
    /// that call finishes, so a JS failure throws out of this method before the message is shown.
    /// </summary>
    private async Task CopyToClipboard(string? textToCopy)
    {
        if (string.IsNullOrWhiteSpace(textToCopy))
        {
            Snackbar.Add("Nothing to copy to clipboard.", Severity.Error);
            return;
        }

        await JSRuntime.InvokeVoidAsync("navigator.clipboard.writeText", textToCopy);
        Snackbar.Add("Copied to clipboard successfully.", Severity.Success);
    }

    /// <summary>
    /// Each channel is 0 to 255, written as two uppercase hex digits: 255, 0, 16 gives "#FF0010".
    /// </summary>
    private static string GetRandomColorCode()
    {
        int red = random.Next(256);
        int green = random.Next(256);
        int blue = random.Next(256);
        return $"#{red:X2}{green:X2}{blue:X2}";
    }

    /// <summary>
    /// Below 50 is Success, 50 up to but not including 75 is Warning, and 75 or more is Error. So
    /// 49.9 is green, 50 is yellow and 75 is red.
    /// </summary>
    private Color GetProgressColorClass(double value)
    {
        return value switch
        {
            < 50 => Color.Success,
            >= 50 and < 75 => Color.Warning,
            _ => Color.Error
        };
    }

    /// <summary>
    /// One static instance is shared by every component instance and used only by
    /// GetRandomColorCode.
    /// </summary>
    private static readonly Random random = new();
}
