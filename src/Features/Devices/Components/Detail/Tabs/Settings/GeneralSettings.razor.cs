/*
 * Renders a device's general settings as a card of text fields and lets authorised users edit and
 * save them. The fields start read-only. Edit switches on edit mode, and each field's setter then
 * writes straight into the Device object. Save Changes copies the whole Device into an update
 * request and reports the result in a snackbar. It then reloads Device from the server and leaves
 * edit mode. The render tree is built by hand with nested RenderFragment lambdas, and each lambda
 * numbers its frames from its own starting point.
 */
using AdminSite.Models;
using Common.Contracts.Devices;
using Common.Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ApiException = Refit.ApiException;

namespace AdminSite.Features.Devices.Components.Detail.Tabs.Settings;

[Authorize]
public class GeneralSettings : LinenHubComponentBase
{
    /// <summary>
    /// Controls two things: whether the editable fields are read-only, and whether the actions row
    /// shows Edit or Save Changes plus Cancel. Edit sets it to true; Cancel and the end of
    /// SaveChanges set it to false.
    /// </summary>
    private bool _editMode;

    [Parameter] public GetDeviceResponse? Device { get; set; }

    private async Task SaveChanges()
    {
        // Nothing is sent and edit mode stays as it is when there is no device.
        if (Device == null)
        {
            return;
        }
        
        try
        {
            // The request takes every property from the in-memory Device. This includes Enabled,
            // RegionId and KeypadMac, which this grid never shows, so they go back with their
            // loaded values. The enum TypeCode is sent as an int.
            await LinenHubClient.Devices.Update(new UpdateDeviceRequest
            {
                ComputerName = Device.ComputerName,
                DeviceId = Device.DeviceId,
                Id = Device.Id,
                Enabled = Device.Enabled,
                Name = Device.Name,
                TypeCode = (int)Device.TypeCode,
                Location = Device.Location,
                Phone = Device.Phone,
                EnergyId = Device.EnergyId,
                GpsLat = Device.GpsLat,
                GpsLong = Device.GpsLong,
                RegionId = Device.RegionId,
                KeypadMac = Device.KeypadMac,
                CameraSerialFoyer = Device.CameraSerialFoyer,
                CameraSerialFront = Device.CameraSerialFront,
                CameraSerialRear = Device.CameraSerialRear,
                CameraSerialClean = Device.CameraSerialClean,
                ReaderHostClean = Device.ReaderHostClean,
                ReaderHostSoil = Device.ReaderHostSoil,
                ReaderHostFoyer = Device.ReaderHostFoyer,
            });

            // Reached only when Update returns without throwing.
            SnackbarService.Add("Portal updated successfully.", Severity.Success);
        }
        catch (ApiException e)
        {
            // API failures go to the base component's error display; any other exception shows
            // just its message.
            ShowErrors(e);
        }
        catch (Exception e)
        {
            ShowDefaultError(e.Message);
        }
        finally
        {
            // Runs whether the update succeeded or failed, so the fields show the stored values
            // afterwards. After a failed save, the local edits are replaced by the reloaded
            // device. Device.Id is safe to read here because of the null check above.
            Device = await LinenHubClient.Devices.Get(new GetDeviceRequest { Id = Device.Id });
        }

        // Runs only after the reload completes, and ends edit mode for both successful and failed
        // saves.
        _editMode = false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Copies Device to a local once per render. The field lambdas capture this object, and
        // their setters change it in place.
        var device = Device;
        // With no device nothing is rendered, not even the card.
        if (device == null)
        {
            return;
        }

        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<MudCard>(0);
            itemBuilder.AddComponentParameter(1, "Elevation", 25);
            itemBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<MudCardHeader>(0);
                cardBuilder.AddAttribute(1, "CardHeaderContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenComponent<MudText>(0);
                    headerBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(0, "General Settings");
                    }));
                    headerBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();

                // Continues at 2 and 3 after the header's 0 and 1 in the same card builder.
                // Sequence numbers must stay fixed in the code so the renderer can match frames
                // between renders.
                cardBuilder.OpenComponent<MudCardContent>(2);
                cardBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<MudGrid>(0);
                    contentBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(gridBuilder =>
                    {
                        // Each field uses four sequence numbers from its base (base to base+3), so
                        // bases step by 10. The fields inside the type checks below then never
                        // share numbers with the fields always shown.
                        AddTextField(gridBuilder, 0, "Portal Name", device.Name, value => device.Name = value, !_editMode);
                        AddTextField(gridBuilder, 10, "Location", device.Location, value => device.Location = value, !_editMode);
                        AddTextField(gridBuilder, 20, "Phone Number", device.Phone, value => device.Phone = value, !_editMode);
                        AddTextField(gridBuilder, 30, "GPS Latitude", device.GpsLat, value => device.GpsLat = value, !_editMode);
                        AddTextField(gridBuilder, 40, "GPS Longitude", device.GpsLong, value => device.GpsLong = value, !_editMode);
                        AddTextField(gridBuilder, 50, "Computer Name", device.ComputerName, value => device.ComputerName = value, !_editMode);

                        // Lite devices show no camera serial fields. Compact devices show only
                        // Foyer and Clean. Every other type shows all four.
                        if (device.TypeCode != DeviceType.Lite)
                        {
                            if (device.TypeCode != DeviceType.Compact)
                            {
                                AddTextField(gridBuilder, 60, "Camera Serial Front", device.CameraSerialFront, value => device.CameraSerialFront = value, !_editMode);
                                AddTextField(gridBuilder, 70, "Camera Serial Rear", device.CameraSerialRear, value => device.CameraSerialRear = value, !_editMode);
                            }

                            AddTextField(gridBuilder, 80, "Camera Serial Foyer", device.CameraSerialFoyer, value => device.CameraSerialFoyer = value, !_editMode);
                            AddTextField(gridBuilder, 90, "Camera Serial Clean", device.CameraSerialClean, value => device.CameraSerialClean = value, !_editMode);
                        }

                        AddTextField(gridBuilder, 100, "RFID Reader Host Clean", device.ReaderHostClean, value => device.ReaderHostClean = value, !_editMode);
                        AddTextField(gridBuilder, 110, "RFID Reader Host Foyer", device.ReaderHostFoyer, value => device.ReaderHostFoyer = value, !_editMode);
                        AddTextField(gridBuilder, 120, "RFID Reader Host Soil", device.ReaderHostSoil, value => device.ReaderHostSoil = value, !_editMode);
                        // Has no setter and is always read-only, so the device type cannot be
                        // changed here. It renders as a text field of the enum type.
                        AddTextField(gridBuilder, 130, "Portal Type", device.TypeCode, null, true);
                        AddTextField(gridBuilder, 140, "Portal Device Id", device.DeviceId, value => device.DeviceId = value, !_editMode);
                        AddTextField(gridBuilder, 150, "Portal Energy Id", device.EnergyId, value => device.EnergyId = value, !_editMode);
                    }));
                    contentBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();

                // Users without the write:devices policy get no action buttons. They can never
                // enter edit mode, so every field stays read-only for them.
                cardBuilder.OpenComponent<AuthorizeView>(4);
                cardBuilder.AddComponentParameter(5, "Policy", "write:devices");
                cardBuilder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => actionsBuilder =>
                {
                    actionsBuilder.OpenComponent<MudCardActions>(0);
                    actionsBuilder.AddComponentParameter(1, "Class", "d-flex justify-end");
                    actionsBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(buttonsBuilder =>
                    {
                        // Outside edit mode only the Edit button is drawn; the early return skips
                        // Save and Cancel.
                        if (!_editMode)
                        {
                            buttonsBuilder.OpenComponent<MudButton>(0);
                            buttonsBuilder.AddComponentParameter(1, "Variant", Variant.Filled);
                            buttonsBuilder.AddComponentParameter(2, "Color", Color.Info);
                            buttonsBuilder.AddComponentParameter(3, "Class", "pa-2 mx-2");
                            // Passing this as the receiver makes the component re-render after the
                            // click, which redraws the fields as editable.
                            buttonsBuilder.AddComponentParameter(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editMode = true));
                            buttonsBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(0, "Edit")));
                            buttonsBuilder.CloseComponent();
                            return;
                        }

                        // Sequences 10–15 and 20–25 differ from Edit's 0–5, so the renderer treats
                        // the Save and Cancel buttons as different frames from Edit.
                        buttonsBuilder.OpenComponent<MudButton>(10);
                        buttonsBuilder.AddComponentParameter(11, "Variant", Variant.Filled);
                        buttonsBuilder.AddComponentParameter(12, "Color", Color.Primary);
                        buttonsBuilder.AddComponentParameter(13, "Class", "pa-2 mx-2");
                        // SaveChanges is awaited through the callback, and the component
                        // re-renders when the returned task completes.
                        buttonsBuilder.AddComponentParameter(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveChanges));
                        buttonsBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(0, "Save Changes")));
                        buttonsBuilder.CloseComponent();

                        buttonsBuilder.OpenComponent<MudButton>(20);
                        buttonsBuilder.AddComponentParameter(21, "Variant", Variant.Filled);
                        buttonsBuilder.AddComponentParameter(22, "Color", Color.Default);
                        buttonsBuilder.AddComponentParameter(23, "Class", "pa-2 mx-2");
                        buttonsBuilder.AddComponentParameter(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editMode = false));
                        buttonsBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(0, "Cancel")));
                        buttonsBuilder.CloseComponent();
                    }));
                    actionsBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();
            }));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds one grid cell that holds a MudTextField of type T. The field uses sequence through
    /// sequence+3 of the caller's builder. A null setValue leaves the field with no ValueChanged,
    /// so it cannot push edits back.
    /// </summary>
    private void AddTextField<T>(RenderTreeBuilder builder, int sequence, string label, T value, Action<T>? setValue, bool readOnly)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        // A cell is full width on extra-small screens. From md up, a cell spans 3 of the grid's 12
        // columns, which gives four fields per row.
        builder.AddComponentParameter(sequence + 2, "md", 3);
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(fieldBuilder =>
        {
            // Numbers restart at 0 because this lambda gets its own builder.
            fieldBuilder.OpenComponent<MudTextField<T>>(0);
            fieldBuilder.AddComponentParameter(1, "ReadOnly", readOnly);
            fieldBuilder.AddComponentParameter(2, "Label", label);
            fieldBuilder.AddComponentParameter(3, "Variant", Variant.Outlined);
            fieldBuilder.AddComponentParameter(4, "Value", value);
            // The setter is wrapped in an EventCallback on this component, so each change updates
            // the device object and triggers a re-render.
            if (setValue != null)
            {
                fieldBuilder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            }
            fieldBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
