/*
 * Shows and edits one device's linen-station settings as a MudBlazor card that is built in code
 * rather than markup. On initialization it loads the device's settings through the LinenHub client
 * and keeps the nested LinenStationAppSettings object. Every text field and switch writes changes
 * straight back into that object through a ValueChanged callback. The _editMode flag switches
 * fields between read-only and editable and reveals the antenna add button; it is toggled by
 * buttons that only users meeting the "write:devices" policy see. Saving serializes the whole
 * settings object to JSON, sends it with the device id, and reports the outcome in a snackbar.
 */
using Common.Clients.LinenHub;
using Common.Contracts.Devices;
using Common.Contracts.Devices.GetSettings;
using Common.Contracts.Devices.UpdateSettings;
using Common.Core.Models.AppSettings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Linq;
using System.Text.Json;

namespace AdminSite.Features.Devices.Components.Detail.Tabs.Settings;

[Authorize]
public class LinenStationSettings : ComponentBase
{
    private const string DeleteIcon = Icons.Material.Filled.Delete;

    [Inject]
    public required ISnackbar Snackbar { get; set; }

    [Inject]
    public required ILinenHubApiClient lhClient { get; set; }

    [Parameter]
    public GetDeviceResponse Device { get; set; }

    [Parameter]
    public EnvVariable EnvVariable { get; set; }
    
    /// <summary>
    /// Read on every render: fields get ReadOnly = !_editMode, and the action bar chooses between
    /// Edit and Save/Cancel. It is set true only by the Edit button, and set false by Cancel and at
    /// the end of SaveChanges.
    /// </summary>
    private bool _editMode = false;

    /// <summary>
    /// Holds the full settings response for the device; only its LinenStationAppSettings part is
    /// used by this component.
    /// </summary>
    private EnvVariable _envVariable;

    /// <summary>
    /// Null until loading finishes, and while it or its AppSettings is null a spinner is rendered.
    /// All form bindings mutate this instance in place, so it is exactly what SaveChanges
    /// serializes.
    /// </summary>
    LinenStationAppSettings? _linenStationAppSettings;

    protected override async Task OnInitializedAsync()
    {
        // Without a device there is no id to query, so nothing loads and the spinner keeps
        // showing.
        if (Device == null)
        {
            return;
        }

        _envVariable = await lhClient.Devices.GetSettings(new GetDeviceSettingsRequest()
        {
            Id = Device.Id
        });

        _linenStationAppSettings = _envVariable.LinenStationAppSettings;

        // Requests a render so the spinner gives way to the form once the settings have arrived.
        StateHasChanged();
    }

    private async Task SaveChanges()
    {
        if (Device == null)
        {
            return;
        }

        // Serializes the wrapper object, not just AppSettings, so the JSON sent carries the same
        // shape that was loaded.
        var jsonData = JsonSerializer.Serialize(_linenStationAppSettings);

        // Any exception from the update call is caught and shown as an error snackbar instead of
        // surfacing to the page.
        try
        {
            await lhClient.Devices.UpdateSettings(new UpdateDeviceSettingsRequest()
            {
                Id = Device.Id,
                JsonData = jsonData
            });

            Snackbar.Add("Portal updated successfully.", Severity.Success);
        }
        catch
        {
            Snackbar.Add("Failed to update Portal details.", Severity.Error);
        }

        // Edit mode ends whether the update succeeded or failed. The EventCallback that invoked
        // this method re-renders the component afterward, which turns the fields read-only again.
        _editMode = false;
    }

    private void AddAntenna()
    {
        // Appends an antenna with default values. Because this runs through an EventCallback bound
        // to this component, the card re-renders and shows a new antenna section at the end of the
        // list.
        _linenStationAppSettings?.AppSettings?.RfidSettings.Antennas.Add(new AntennaSettings());
    }

    private void RemoveAntenna(int index)
    {
        // The index comes from an antenna header, whose delete button is rendered only for index 1
        // and above, so the first antenna cannot be removed from the UI.
        _linenStationAppSettings?.AppSettings?.RfidSettings.Antennas.RemoveAt(index);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Until AppSettings is present, only an indeterminate spinner is rendered; the form below
        // relies on AppSettings being non-null.
        if (_linenStationAppSettings?.AppSettings == null)
        {
            builder.OpenComponent<MudProgressCircular>(0);
            builder.AddAttribute(1, "Color", Color.Default);
            builder.AddAttribute(2, "Indeterminate", true);
            builder.CloseComponent();
            return;
        }

        // Sequence numbers continue after the spinner branch so that each branch has its own
        // frames when the diff compares renders.
        builder.OpenComponent<MudItem>(3);
        builder.AddAttribute(4, "xs", 12);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<MudCard>(0);
            itemBuilder.AddAttribute(1, "Elevation", 25);
            // BuildCardContent is passed as a method group. It runs when MudCard renders its child
            // content, so it reads _linenStationAppSettings and _editMode as they are at that
            // moment.
            itemBuilder.AddAttribute(2, "ChildContent", (RenderFragment)BuildCardContent);
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildCardContent(RenderTreeBuilder builder)
    {
        // The null-forgiving operator rests on BuildRenderTree, the only caller path, having
        // already returned when AppSettings was null.
        var settings = _linenStationAppSettings!.AppSettings;

        // Each helper wraps its output in a region, so the numbers here only need to be unique and
        // increasing within this builder, while every helper restarts its own numbering at 0.
        AddCardHeader(builder, 0, "App Settings");
        AddSection(builder, 1, fields =>
        {
            AddTextField(fields, 0, "Device Name", settings.DeviceName, value => settings.DeviceName = value);
            AddTextField(fields, 1, "Time Zone", settings.TimeZone, value => settings.TimeZone = value);
            AddTextField(fields, 2, "Device Type", settings.DeviceType, value => settings.DeviceType = value);
        });

        AddCardHeader(builder, 2, "Linen Hub Auth Settings");
        AddSection(builder, 3, fields =>
        {
            AddTextField(fields, 0, "Region Id", settings.LinenHubAuthSettings.RegionId, value => settings.LinenHubAuthSettings.RegionId = value);
            AddTextField(fields, 1, "Kiosk Id", settings.LinenHubAuthSettings.KioskId, value => settings.LinenHubAuthSettings.KioskId = value);
            AddTextField(fields, 2, "Portal Id", settings.LinenHubAuthSettings.PortalId, value => settings.LinenHubAuthSettings.PortalId = value);
        });

        AddCardHeader(builder, 4, "MQTT Settings");
        AddSection(builder, 5, fields =>
        {
            // Passing md 6 makes this lone field half width on medium screens instead of the
            // default quarter width.
            AddTextField(fields, 0, "Product Lookup Wait Time Seconds", settings.MqttSettings.ProductLookupWaitTimeSeconds, value => settings.MqttSettings.ProductLookupWaitTimeSeconds = value, 6);
        });

        AddCardHeader(builder, 6, "Moxa Settings");
        AddSection(builder, 7, fields =>
        {
            // A local alias keeps the setter lambdas short; they capture this same object, so
            // edits land in the loaded settings.
            var moxa = settings.MoxaSettings;
            AddTextField(fields, 0, "Door Timeout", moxa.DoorTimeout, value => moxa.DoorTimeout = value);
            AddTextField(fields, 1, "Fan Output", moxa.FanOutput, value => moxa.FanOutput = value);
            AddTextField(fields, 2, "Fan Output", moxa.FanOutput, value => moxa.FanOutput = value);
            AddTextField(fields, 3, "Front Button Input", moxa.FrontButtonInput, value => moxa.FrontButtonInput = value);
            AddTextField(fields, 4, "Front Door Output", moxa.FrontDoorOutput, value => moxa.FrontDoorOutput = value);
            AddTextField(fields, 5, "Front Door Flush Switch Input", moxa.FrontDoorFlushSwitchInput, value => moxa.FrontDoorFlushSwitchInput = value);
            AddTextField(fields, 6, "Front Door Open Switch Input", moxa.FrontDoorOpenSwitchInput, value => moxa.FrontDoorOpenSwitchInput = value);
            AddTextField(fields, 7, "Front Radar Input", moxa.FrontRadarInput, value => moxa.FrontRadarInput = value);
            AddTextField(fields, 8, "Rear Button Input", moxa.RearButtonInput, value => moxa.RearButtonInput = value);
            AddTextField(fields, 9, "Rear Door Flush Switch Input", moxa.RearDoorFlushSwitchInput, value => moxa.RearDoorFlushSwitchInput = value);
            AddTextField(fields, 10, "Rear Door Open Switch Input", moxa.RearDoorOpenSwitchInput, value => moxa.RearDoorOpenSwitchInput = value);
            AddTextField(fields, 11, "Rear Radar Input", moxa.RearRadarInput, value => moxa.RearRadarInput = value);
            AddTextField(fields, 12, "Rear Door Output", moxa.RearDoorOutput, value => moxa.RearDoorOutput = value);
            AddTextField(fields, 13, "Green LED Output", moxa.GreenLedOutput, value => moxa.GreenLedOutput = value);
            AddTextField(fields, 14, "Red LED Output", moxa.RedLedOutput, value => moxa.RedLedOutput = value);
            AddTextField(fields, 15, "White LED Output", moxa.WhiteLedOutput, value => moxa.WhiteLedOutput = value);
            AddTextField(fields, 16, "Moxa IP", moxa.MoxaIp, value => moxa.MoxaIp = value);
        });

        AddCardHeader(builder, 8, "Impinj Service Options");
        AddSection(builder, 9, fields =>
        {
            var impinj = settings.ImpinjServiceOptions;
            AddTextField(fields, 0, "Address", impinj.Address, value => impinj.Address = value);
            AddTextField(fields, 1, "Name", impinj.Name, value => impinj.Name = value);
            AddTextField(fields, 2, "Retry Delay", impinj.RetryDelay, value => impinj.RetryDelay = value);
        });

        AddCardHeader(builder, 10, "Rfid Settings");
        AddSection(builder, 11, fields =>
        {
            var rfid = settings.RfidSettings;
            AddTextField(fields, 0, "Rfmode", rfid.RfMode, value => rfid.RfMode = value);
            AddTextField(fields, 1, "Search Mode", rfid.SearchMode, value => rfid.SearchMode = value);
            AddTextField(fields, 2, "Session", rfid.Session, value => rfid.Session = value);
            AddTextField(fields, 3, "Tag Population Estimate", rfid.TagPopulationEstimate, value => rfid.TagPopulationEstimate = value);
        });

        // The Add Antenna button appears only in edit mode, which is reachable only through the
        // policy-guarded Edit button.
        if (_editMode)
        {
            builder.OpenComponent<MudCardActions>(12);
            builder.AddAttribute(13, "Class", "pl-4");
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(actionsBuilder =>
            {
                AddButton(actionsBuilder, 0, Color.Info, "ml-auto", EventCallback.Factory.Create<MouseEventArgs>(this, AddAntenna), "Add Antenna");
            }));
            builder.CloseComponent();
        }

        AddSection(builder, 15, antennaBuilder =>
        {
            if (settings.RfidSettings.Antennas.Count > 0)
            {
                // Pairs each antenna with its zero-based position. For example, a list of three
                // antennas yields indices 0, 1 and 2, which produce headers numbered 1 to 3.
                foreach (var (antenna, index) in settings.RfidSettings.Antennas.Select((value, i) => (value, i)))
                {
                    // Every antenna gets its own region with the same sequence, so the frames
                    // inside each one are matched independently of its siblings.
                    antennaBuilder.OpenRegion(0);
                    AddAntennaHeader(antennaBuilder, 0, index);
                    AddSection(antennaBuilder, 1, fields =>
                    {
                        AddSwitch(fields, 0, "Is Enabled", antenna.IsEnabled, value => antenna.IsEnabled = value);
                        AddSwitch(fields, 1, "MaxRxSensitivity", antenna.MaxRxSensitivity, value => antenna.MaxRxSensitivity = value);
                        AddSwitch(fields, 2, "MaxTxPower", antenna.MaxTxPower, value => antenna.MaxTxPower = value);
                        AddTextField(fields, 3, "Port Number", antenna.PortNumber, value => antenna.PortNumber = value);
                        AddTextField(fields, 4, "Port Name", antenna.PortName, value => antenna.PortName = value);
                        AddTextField(fields, 5, "TxPowerInDbm", antenna.TxPowerInDbm, value => antenna.TxPowerInDbm = value);
                        AddTextField(fields, 6, "RxSensitivityInDbm", antenna.RxSensitivityInDbm, value => antenna.RxSensitivityInDbm = value);
                    });
                    antennaBuilder.CloseRegion();
                }
            }
        });

        // Edit, Save and Cancel render only for users who satisfy the "write:devices" policy. The
        // authentication state passed as context is not used.
        builder.OpenComponent<AuthorizeView>(16);
        builder.AddAttribute(17, "Policy", "write:devices");
        builder.AddAttribute(18, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
        {
            authorizedBuilder.OpenComponent<MudCardActions>(0);
            authorizedBuilder.AddAttribute(1, "Class", "pb-4 pl-4");
            authorizedBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(actionsBuilder =>
            {
                // Outside edit mode only Edit is shown; it flips the flag, and the callback's
                // re-render makes fields writable.
                if (!_editMode)
                {
                    AddButton(actionsBuilder, 0, Color.Info, "ml-auto", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editMode = true), "Edit");
                    return;
                }

                AddButton(actionsBuilder, 1, Color.Primary, "ml-auto", EventCallback.Factory.Create<MouseEventArgs>(this, SaveChanges), "Save Changes");
                AddButton(actionsBuilder, 2, Color.Default, "pa-2 mx-2", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editMode = false), "Cancel");
            }));
            authorizedBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses a region so the header's inner sequence numbers can start at 0 regardless of where the
    /// caller places it.
    /// </summary>
    private static void AddCardHeader(RenderTreeBuilder builder, int sequence, string title)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudCardHeader>(0);
        builder.AddAttribute(1, "CardHeaderContent", (RenderFragment)(headerBuilder =>
        {
            headerBuilder.OpenComponent<MudText>(0);
            headerBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, title)));
            headerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps the given fields in card content holding a MudGrid, so each field's MudItem lays out
    /// on the grid's twelve columns.
    /// </summary>
    private static void AddSection(RenderTreeBuilder builder, int sequence, RenderFragment fields)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudCardContent>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<MudGrid>(0);
            contentBuilder.AddAttribute(1, "ChildContent", fields);
            contentBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Generic so MudTextField&lt;T&gt; converts input to the bound property's own type. The
    /// default md of 3 fits four fields per row on medium screens, while xs 12 stacks them on small
    /// ones.
    /// </summary>
    private void AddTextField<T>(RenderTreeBuilder builder, int sequence, string label, T value, Action<T> setValue, int md = 3)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "xs", 12);
        builder.AddAttribute(2, "md", md);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<MudTextField<T>>(0);
            // Evaluated when this fragment renders, so toggling _editMode followed by a re-render
            // changes every field at once.
            itemBuilder.AddAttribute(1, "ReadOnly", !_editMode);
            itemBuilder.AddAttribute(2, "Label", label);
            itemBuilder.AddAttribute(3, "Variant", Variant.Outlined);
            itemBuilder.AddAttribute(4, "Value", value);
            // Invokes setValue with the converted value and re-renders this component, so the
            // field shows the stored value afterward.
            itemBuilder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same layout as AddTextField but fixed at md 4, giving three switches per row on medium
    /// screens.
    /// </summary>
    private void AddSwitch(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "xs", 12);
        builder.AddAttribute(2, "md", 4);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<MudSwitch<bool>>(0);
            itemBuilder.AddAttribute(1, "ReadOnly", !_editMode);
            itemBuilder.AddAttribute(2, "Label", label);
            itemBuilder.AddAttribute(3, "Color", Color.Warning);
            itemBuilder.AddAttribute(4, "Value", value);
            itemBuilder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Produces "Rfid Antenna N" with N = index + 1. For example, index 0 gives "Rfid Antenna 1"
    /// with no button, and index 2 gives "Rfid Antenna 3" followed by a small delete button.
    /// </summary>
    private void AddAntennaHeader(RenderTreeBuilder builder, int sequence, int index)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudCardHeader>(0);
        builder.AddAttribute(1, "CardHeaderContent", (RenderFragment)(headerBuilder =>
        {
            headerBuilder.OpenComponent<MudText>(0);
            headerBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(0, "Rfid Antenna ");
                textBuilder.AddContent(1, index + 1);
                if (index != 0)
                {
                    textBuilder.AddContent(2, " ");
                    textBuilder.OpenComponent<MudButton>(3);
                    textBuilder.AddAttribute(4, "Size", Size.Small);
                    textBuilder.AddAttribute(5, "Style", "max-width: 20px; min-width: 30px; padding-right: 0;");
                    // The lambda captures this call's index parameter, so each button removes the
                    // antenna it was rendered for in that render.
                    textBuilder.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAntenna(index)));
                    textBuilder.AddAttribute(7, "Variant", Variant.Filled);
                    textBuilder.AddAttribute(8, "StartIcon", DeleteIcon);
                    textBuilder.AddAttribute(9, "Color", Color.Error);
                    textBuilder.CloseComponent();
                }
            }));
            headerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a filled button whose click callback and label are supplied by the caller; it is
    /// wrapped in a region like the other helpers.
    /// </summary>
    private static void AddButton(RenderTreeBuilder builder, int sequence, Color color, string cssClass, EventCallback<MouseEventArgs> onClick, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "Variant", Variant.Filled);
        builder.AddAttribute(2, "Color", color);
        builder.AddAttribute(3, "Class", cssClass);
        builder.AddAttribute(4, "onclick", onClick);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
