/*
 * A Blazor component that loads one device's MultiSoil settings, shows them as text fields in
 * three card sections, and sends edits back through the LinenHub client. OnInitializedAsync
 * fetches the settings once and keeps the nested settings object. BuildRenderTree binds each field
 * to a setter lambda that writes into that same object, so edits change it in place. SaveChanges
 * serializes that object and posts it as JSON. The shared _editMode flag decides whether fields
 * are read-only and which buttons appear; Edit, Save and Cancel flip it.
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
using System.Text.Json;

namespace AdminSite.Features.Devices.Components.Detail.Tabs.Settings
{
    /// <summary>
    /// Page-level authorization lets signed-in users view the settings; write access is checked
    /// separately around the action buttons.
    /// </summary>
    [Authorize]
    public class MultiSoilSettings : ComponentBase
    {
        [Inject]
        public required ISnackbar Snackbar { get; set; }

        [Inject]
        public required ILinenHubApiClient lhClient { get; set; }

        /// <summary>
        /// If no device is supplied, nothing is fetched and the spinner stays on screen, because
        /// the settings object remains null.
        /// </summary>
        [Parameter]
        public GetDeviceResponse Device { get; set; } 

        /// <summary>
        /// Read at render time by every text field's ReadOnly parameter and by the action bar. Only
        /// the button callbacks and SaveChanges change it.
        /// </summary>
        private bool _editMode = false;
        private EnvVariable _envVariable;
        /// <summary>
        /// The single object that the fields mutate and SaveChanges serializes. Replacing it would
        /// detach any edits already made.
        /// </summary>
        private MultiSoilAppSettings _multiSoilAppSettings;

        protected override async Task OnInitializedAsync()
        {
            if (Device == null)
                return;

            // The fetch happens once per component instance, so a change to the Device parameter
            // after initialization does not reload settings.
            _envVariable = await lhClient.Devices.GetSettings(new GetDeviceSettingsRequest { Id = Device.Id });
            _multiSoilAppSettings = _envVariable.MultiSoilAppSettings;

            // Requests a render so the spinner is replaced by the loaded fields.
            StateHasChanged();
        }

        private async Task SaveChanges()
        {
            if (Device == null)
                return;

            // Uses default serializer options, so the payload is the whole settings object as it
            // stands after in-place edits, not just changed fields.
            var json = JsonSerializer.Serialize(_multiSoilAppSettings);

            // Any exception from the update call is turned into an error snackbar instead of
            // propagating into the button's event callback.
            try
            {
                await lhClient.Devices.UpdateSettings(new UpdateDeviceSettingsRequest
                {
                    Id = Device.Id,
                    JsonData = json
                });
                Snackbar.Add("Portal updated successfully.", Severity.Success);
            }
            catch (Exception)
            {
                Snackbar.Add("Failed to update Portal details.", Severity.Error);
            }

            // Edit mode ends whether the update succeeded or failed. Because this runs from an
            // EventCallback bound to this component, a re-render follows and the fields become
            // read-only again.
            _editMode = false;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Only these sub-objects are checked before the form renders. The field lambdas below
            // dereference them directly, so a missing one would fail during rendering.
            if (_multiSoilAppSettings == null
                || _multiSoilAppSettings.Logging?.LogLevel == null
                || _multiSoilAppSettings.Loki == null
                || _multiSoilAppSettings.AppSettings == null)
            {
                // The spinner branch uses sequences 0–2 and the form branch starts at 3, so the
                // renderer's diff treats the two branches as different frames when loading
                // completes.
                builder.OpenComponent<MudProgressCircular>(0);
                builder.AddComponentParameter(1, "Color", Color.Default);
                builder.AddComponentParameter(2, "Indeterminate", true);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudItem>(3);
            builder.AddComponentParameter(4, "xs", 12);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(0);
                item.AddComponentParameter(1, "Elevation", 25);
                item.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
                {
                    // Sections take sequences 0–2 in the card builder and AuthorizeView takes 3.
                    // Each section opens its own region, so the numbers inside AddSection cannot
                    // collide with these.
                    AddSection(card, 0, "Logging", grid =>
                    {
                        // The md values are column widths in MudGrid's 12-column layout. Here
                        // three md=3 fields use 9 of 12 columns on medium screens and up, and
                        // xs=12 stacks them full width on small screens.
                        AddTextField(grid, 0, 3, "Default", _multiSoilAppSettings.Logging.LogLevel.Default,
                            value => _multiSoilAppSettings.Logging.LogLevel.Default = value);
                        AddTextField(grid, 1, 3, "Microsoft", _multiSoilAppSettings.Logging.LogLevel.Microsoft,
                            value => _multiSoilAppSettings.Logging.LogLevel.Microsoft = value);
                        AddTextField(grid, 2, 3, "Microsoft Hosting Lifetime", _multiSoilAppSettings.Logging.LogLevel.MicrosoftHostingLifetime,
                            value => _multiSoilAppSettings.Logging.LogLevel.MicrosoftHostingLifetime = value);
                    });

                    AddSection(card, 1, "Loki", grid =>
                    {
                        // This section's widths add up to 3+3+4+3+5+3 = 21 columns, so the fields
                        // wrap onto a second row on medium screens.
                        AddTextField(grid, 0, 3, "Log Level Default", _multiSoilAppSettings.Loki.LogLevel.Default,
                            value => _multiSoilAppSettings.Loki.LogLevel.Default = value);
                        AddTextField(grid, 1, 3, "Log Level Microsoft", _multiSoilAppSettings.Loki.LogLevel.Microsoft,
                            value => _multiSoilAppSettings.Loki.LogLevel.Microsoft = value);
                        AddTextField(grid, 2, 4, "Log Level Microsoft Hosting Lifetime", _multiSoilAppSettings.Loki.LogLevel.MicrosoftHostingLifetime,
                            value => _multiSoilAppSettings.Loki.LogLevel.MicrosoftHostingLifetime = value);
                        AddTextField(grid, 3, 3, "Client", _multiSoilAppSettings.Loki.Client,
                            value => _multiSoilAppSettings.Loki.Client = value);
                        AddTextField(grid, 4, 5, "Grpc Address", _multiSoilAppSettings.Loki.Grpc.Address,
                            value => _multiSoilAppSettings.Loki.Grpc.Address = value);
                        AddTextField(grid, 5, 3, "Static Labels JobName", _multiSoilAppSettings.Loki.StaticLabels.JobName,
                            value => _multiSoilAppSettings.Loki.StaticLabels.JobName = value);
                    });

                    AddSection(card, 2, "App Settings", grid =>
                    {
                        // T is inferred from each property's declared type, so each MudTextField
                        // edits that type directly and its setter lambda assigns without
                        // conversion.
                        AddTextField(grid, 0, 3, "Event Epc Count", _multiSoilAppSettings.AppSettings.EventEpcCount,
                            value => _multiSoilAppSettings.AppSettings.EventEpcCount = value);
                        AddTextField(grid, 1, 3, "Computer Name", _multiSoilAppSettings.AppSettings.ComputerName,
                            value => _multiSoilAppSettings.AppSettings.ComputerName = value);
                        AddTextField(grid, 2, 3, "Region ID", _multiSoilAppSettings.AppSettings.RegionOid,
                            value => _multiSoilAppSettings.AppSettings.RegionOid = value);
                        AddTextField(grid, 3, 3, "Reader Mode", _multiSoilAppSettings.AppSettings.ReaderMode,
                            value => _multiSoilAppSettings.AppSettings.ReaderMode = value);
                        AddTextField(grid, 4, 3, "Update Frequency Minutes", _multiSoilAppSettings.AppSettings.UpdateFrequencyMinutes,
                            value => _multiSoilAppSettings.AppSettings.UpdateFrequencyMinutes = value);
                        AddTextField(grid, 5, 3, "MQTT Server", _multiSoilAppSettings.AppSettings.MqttServer,
                            value => _multiSoilAppSettings.AppSettings.MqttServer = value);
                        AddTextField(grid, 6, 3, "Portal Id", _multiSoilAppSettings.AppSettings.PortalId,
                            value => _multiSoilAppSettings.AppSettings.PortalId = value);
                    });

                    // The Edit, Save and Cancel buttons render only for users who satisfy the
                    // write:devices policy. Everyone else sees the fields permanently read-only
                    // because _editMode can never be set.
                    card.OpenComponent<AuthorizeView>(3);
                    card.AddComponentParameter(4, "Policy", "write:devices");
                    // The authentication state passed in as context is not used; the fragment only
                    // needs the policy gate.
                    card.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(context => actions =>
                    {
                        actions.OpenComponent<MudCardActions>(0);
                        actions.AddComponentParameter(1, "Class", "pb-4 pl-4");
                        actions.AddAttribute(2, "ChildContent", (RenderFragment)(buttons =>
                        {
                            // Outside edit mode only the Edit button renders, with sequences 0–5.
                            // The save and cancel pair uses 6–17, so switching modes produces
                            // distinct frames.
                            if (!_editMode)
                            {
                                buttons.OpenComponent<MudButton>(0);
                                buttons.AddComponentParameter(1, "Variant", Variant.Filled);
                                buttons.AddComponentParameter(2, "Color", Color.Info);
                                buttons.AddComponentParameter(3, "Class", "ml-auto");
                                // Setting the flag through an EventCallback bound to this
                                // component triggers a re-render, which flips every field's
                                // ReadOnly parameter.
                                buttons.AddComponentParameter(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editMode = true));
                                buttons.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Edit")));
                                buttons.CloseComponent();
                                return;
                            }

                            buttons.OpenComponent<MudButton>(6);
                            buttons.AddComponentParameter(7, "Variant", Variant.Filled);
                            buttons.AddComponentParameter(8, "Color", Color.Primary);
                            buttons.AddComponentParameter(9, "Class", "ml-auto");
                            // The Task returned by SaveChanges is awaited by the callback, so the
                            // re-render after save happens only once the update and snackbar have
                            // completed.
                            buttons.AddComponentParameter(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveChanges()));
                            buttons.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Save Changes")));
                            buttons.CloseComponent();

                            buttons.OpenComponent<MudButton>(12);
                            buttons.AddComponentParameter(13, "Variant", Variant.Filled);
                            buttons.AddComponentParameter(14, "Color", Color.Default);
                            buttons.AddComponentParameter(15, "Class", "pa-2 mx-2");
                            // Cancel only leaves edit mode; it sends nothing to the client.
                            buttons.AddComponentParameter(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editMode = false));
                            buttons.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Cancel")));
                            buttons.CloseComponent();
                        }));
                        actions.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a header and a grid of fields in a region, so callers number sections 0, 1, 2 and
        /// the fixed sequences 0–3 inside stay unique per section. The fields fragment is rendered
        /// as the grid's child content.
        /// </summary>
        private static void AddSection(RenderTreeBuilder builder, int sequence, string title, RenderFragment fields)
        {
            builder.OpenRegion(sequence);

            builder.OpenComponent<MudCardHeader>(0);
            builder.AddAttribute(1, "CardHeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(0);
                // The title is captured by the lambda, so each section's header shows its own text
                // when the fragment runs.
                header.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
                header.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudCardContent>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudGrid>(0);
                content.AddAttribute(1, "ChildContent", fields);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one labeled field in a grid cell. value is the property value captured at render
        /// time, and setValue writes user input back into the shared settings object.
        /// </summary>
        private void AddTextField<T>(RenderTreeBuilder builder, int sequence, int md, string label, T value, Action<T> setValue)
        {
            // The region gives each field its own sequence space, so the callers' 0..6 indices
            // only need to be unique within one section.
            builder.OpenRegion(sequence);

            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "md", md);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<T>>(0);
                // Read-only state is taken from _editMode when this fragment renders, so it
                // updates on the re-render that follows each button click.
                item.AddComponentParameter(1, "ReadOnly", !_editMode);
                item.AddComponentParameter(2, "Label", label);
                item.AddComponentParameter(3, "Variant", Variant.Outlined);
                item.AddComponentParameter(4, "Value", value);
                // Created with this as receiver: after setValue runs, the component re-renders and
                // the field shows the stored value.
                item.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
                item.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseRegion();
        }
    }
}
