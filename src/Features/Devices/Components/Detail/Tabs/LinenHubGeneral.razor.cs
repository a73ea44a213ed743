/*
 * Renders the general tab for a device: an indeterminate progress bar while Device is null,
 * otherwise a MudGrid of camera cards and a status panel. OnParametersSet parses the device's
 * StatusData JSON into a PortalStatus and wraps it in a PortalDetails. BuildRenderTree only reads
 * those two fields. Blazor calls OnParametersSet before each render that follows a parameter
 * change, so parsing happens first. Each camera card comes from RenderCameraCard, which takes a
 * sequence base and wraps its output in a region so every card can reuse the same inner sequence
 * numbers.
 */
using Common.Contracts.Dashboard;
using Common.Contracts.Devices;
using Common.Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Text.Json;
using StatusComponents = AdminSite.Features.Devices.Components.Detail.Status;

namespace AdminSite.Features.Devices.Components.Detail.Tabs;

[Authorize]
public class LinenHubGeneral : ComponentBase
{
    /// <summary>
    /// Null means the device is not loaded yet, and only the progress bar renders.
    /// </summary>
    [Parameter]
    public GetDeviceResponse? Device { get; set; }

    /// <summary>
    /// Stays null until a Device with status data arrives, which is why the render code reads it
    /// through the null-conditional operator.
    /// </summary>
    private PortalStatus _status = null!;
    /// <summary>
    /// Built together with _status and handed to DeviceStatusAlert, so it is null under the same
    /// conditions.
    /// </summary>
    private PortalDetails _portalDetails = null!;


    /// <summary>
    /// Runs on every parameter set, so a Device set after the first render, or changed to another,
    /// has its status read.
    /// </summary>
    protected override void OnParametersSet()
    {
        // With no status data, both fields keep whatever an earlier parameter set left in them, or
        // null on the first run.
        if (Device?.StatusData == null)
        {
            return;
        }

        // Malformed JSON throws JsonException here. A JSON null literal yields null despite the
        // null-forgiving operator, and the render code tolerates that.
        _status = JsonSerializer.Deserialize<PortalStatus>(Device.StatusData)!;
        // Id and name come from the device record, while the status comes from the parsed JSON, so
        // the alert gets all three in one object.
        _portalDetails = new PortalDetails
        {
            PortalId = Device.DeviceId,
            PortalName = Device.Name,
            Status = _status
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Device == null)
        {
            // Sequences 0 to 3 belong only to this branch, and the grid branch starts at 4, so the
            // two shapes never share a sequence number.
            builder.OpenComponent<MudProgressLinear>(0);
            builder.AddComponentParameter(1, "Color", Color.Primary);
            builder.AddComponentParameter(2, "Indeterminate", true);
            builder.AddComponentParameter(3, "Class", "my-7");
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudGrid>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
        {
            // LinenHub shows four cameras, LinenHubCompact shows two, and other types show none,
            // while the status panel below renders for every type.
            if (Device.TypeCode is DeviceType.LinenHub or DeviceType.LinenHubCompact)
            {
                // Bases 6, 28, 49 and 71 give each card's region its own sequence in the grid.
                // When _status is set, its CameraStatus must hold at least two entries for Compact
                // and four for LinenHub, or the indexing throws.
                RenderCameraCard(grid, 6, Device.Camera1SnapshotImageUrl, Device.Camera1LiveFeedUrl, _status?.CameraStatus[0]);
                RenderCameraCard(grid, 28, Device.Camera2SnapshotImageUrl, Device.Camera2LiveFeedUrl, _status?.CameraStatus[1]);

                if (Device.TypeCode == DeviceType.LinenHub)
                {
                    RenderCameraCard(grid, 49, Device.Camera3SnapshotImageUrl, Device.Camera3LiveFeedUrl, _status?.CameraStatus[2]);
                    RenderCameraCard(grid, 71, Device.Camera4SnapshotImageUrl, Device.Camera4LiveFeedUrl, _status?.CameraStatus[3]);
                }
            }

            // The status panel is full width at sm and half width at md, where it sits beside the
            // camera cards.
            grid.OpenComponent<MudItem>(92);
            grid.AddComponentParameter(93, "sm", 12);
            grid.AddComponentParameter(94, "md", 6);
            grid.AddAttribute(95, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudPaper>(96);
                item.AddComponentParameter(97, "Class", "pa-4");
                item.AddAttribute(98, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudGrid>(99);
                    paper.AddComponentParameter(100, "Class", "pa-1");
                    paper.AddAttribute(101, "ChildContent", (RenderFragment)(statusGrid =>
                    {
                        // The alert spans the whole row (xs 12), and the two columns below take
                        // half the row each (xs 6).
                        statusGrid.OpenComponent<MudItem>(102);
                        statusGrid.AddComponentParameter(103, "xs", 12);
                        statusGrid.AddComponentParameter(104, "Class", "pa-1");
                        statusGrid.AddAttribute(105, "ChildContent", (RenderFragment)(alertItem =>
                        {
                            alertItem.OpenComponent<DeviceStatusAlert>(106);
                            // Still set to null when OnParametersSet returned early.
                            alertItem.AddComponentParameter(107, "PortalDetails", _portalDetails);
                            alertItem.AddComponentParameter(108, "IncludeName", false);
                            alertItem.CloseComponent();
                        }));
                        statusGrid.CloseComponent();

                        statusGrid.OpenComponent<MudItem>(110);
                        statusGrid.AddComponentParameter(111, "xs", 6);
                        statusGrid.AddComponentParameter(112, "Class", "pa-1");
                        statusGrid.AddAttribute(113, "ChildContent", (RenderFragment)(leftItem =>
                        {
                            // The left column shows kiosk status, then door status, and each
                            // receives null while _status is null.
                            leftItem.OpenComponent<StatusComponents.KioskStatus>(114);
                            leftItem.AddComponentParameter(115, "Status", _status?.KioskStatus);
                            leftItem.CloseComponent();
                            leftItem.OpenComponent<StatusComponents.DoorStatus>(117);
                            leftItem.AddComponentParameter(118, "DoorStatuses", _status?.DoorStatus);
                            leftItem.CloseComponent();
                        }));
                        statusGrid.CloseComponent();

                        statusGrid.OpenComponent<MudItem>(120);
                        statusGrid.AddComponentParameter(121, "xs", 6);
                        statusGrid.AddComponentParameter(122, "Class", "pa-1");
                        statusGrid.AddAttribute(123, "ChildContent", (RenderFragment)(rightItem =>
                        {
                            // The right column shows keypad status, then reader statuses, read the
                            // same way as the left.
                            rightItem.OpenComponent<StatusComponents.KeypadStatus>(124);
                            rightItem.AddComponentParameter(125, "KeypadStatuses", _status?.KeypadStatus);
                            rightItem.CloseComponent();
                            rightItem.OpenComponent<StatusComponents.ReaderStatus>(127);
                            rightItem.AddComponentParameter(128, "ReaderStatuses", _status?.ReaderStatus);
                            rightItem.CloseComponent();
                        }));
                        statusGrid.CloseComponent();
                    }));
                    paper.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one camera card into builder at the given sequence. Inside the region, sequence
    /// numbers restart at 0, so repeated calls from the same grid don't collide. The URLs and
    /// cameraState may all be null.
    /// </summary>
    private static void RenderCameraCard(RenderTreeBuilder builder, int sequence, string? imageUrl, string? liveFeedUrl, CameraStatus? cameraState)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "sm", 6);
        // In a 12-column grid, xs 12, sm 6 and md 3 give one, two or four cards per row.
        builder.AddComponentParameter(3, "md", 3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(0);
            item.AddComponentParameter(1, "Elevation", 25);
            item.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardMedia>(0);
                card.AddComponentParameter(1, "Height", 200);
                card.AddComponentParameter(2, "Image", imageUrl);
                card.CloseComponent();
                card.OpenComponent<MudCardContent>(3);
                card.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudLink>(0);
                    // The link opens the live feed in a new tab, and its content is the camera's
                    // status indicator, so clicking the status opens the feed.
                    content.AddComponentParameter(1, "Href", liveFeedUrl);
                    content.AddComponentParameter(2, "target", "_blank");
                    content.AddComponentParameter(3, "Typo", Typo.body1);
                    content.AddAttribute(4, "ChildContent", (RenderFragment)(link =>
                    {
                        link.OpenComponent<StatusComponents.CameraStatus>(0);
                        link.AddComponentParameter(1, "CameraState", cameraState);
                        link.CloseComponent();
                    }));
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        // The region closes after the component so the caller's own sequence numbering resumes
        // after it.
        builder.CloseRegion();
    }
}
