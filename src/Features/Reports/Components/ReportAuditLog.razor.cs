/*
 * Renders an audit-log report page for the current region and fetches its rows on demand. When the
 * region becomes ready or changes, the component loads the portal and billing-region lists, and
 * the filter controls write the user's choices into one shared AuditLogFilter. Run Report turns
 * that filter into an AuditLogRequest, stores the response and flags when the server reports more
 * pages than the chosen limit. Save CSV exports the last response. The markup is built by hand in
 * BuildRenderTree, with small helpers that emit select items, table headers and table cells using
 * fixed sequence-number offsets.
 */
using Blazor.DownloadFileFast.Interfaces;
using Common.Contracts.BillingRegions;
using Common.Contracts.Customers;
using Common.Contracts.Devices;
using Common.Contracts.Reports.AuditLog;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using AdminSite.Components;
using AdminSite.Features.Reports.Models;
using AdminSite.Models;

namespace AdminSite.Features.Reports.Components;

/// <summary>
/// Only authorized users can reach this component. It inherits region handling, the LinenHubClient
/// API client and the SnackbarService from LinenHubComponentBase.
/// </summary>
[Authorize]
public class ReportAuditLog : LinenHubComponentBase
{
    /// <summary>
    /// Holds every filter value the controls edit. RunReport copies it into the request, SaveReport
    /// takes the download file name from it, and the customer picker gets its region from it.
    /// </summary>
    private AuditLogFilter _reportFilter = new();
    /// <summary>
    /// Rows shown in the table. RunReport empties it before each run and then replaces it with the
    /// response data.
    /// </summary>
    private List<AuditLogResponse.AuditLogData> _auditLogs = new();

    /// <summary>
    /// Placeholder portal with Id 0 and an empty name. It stays in place until region loading picks
    /// the first real portal, so the portal picker never receives null.
    /// </summary>
    private ListDeviceResponse _currentPortal = new() {Id = 0, Name = string.Empty};
    /// <summary>
    /// Portals offered in the picker. GetData keeps only devices whose TypeCode is 1 or 2.
    /// </summary>
    private List<ListDeviceResponse> _portals = new();
    /// <summary>
    /// Billing regions under the current region, passed to the billing-region picker.
    /// </summary>
    private List<ListBillingRegionResponse> _billingRegions = new();

    /// <summary>
    /// Region id sent with each report request. It is captured once per region change, so requests
    /// use the region that was current when the lists were loaded.
    /// </summary>
    private int? _currentRegionId;

    /// <summary>
    /// Last report response, or null before the first run and while a run is in progress.
    /// SaveReport exports this response, not the table rows.
    /// </summary>
    private AuditLogResponse? _auditLogData;
    /// <summary>
    /// Starts true so the read-limit warning is hidden. RunReport sets it to false when the
    /// response carries a next-page URI, which shows the warning.
    /// </summary>
    bool _eof = true;

    /// <summary>
    /// Billing region picked by the user. It starts unset, and RunReport turns an unset value into
    /// BillingRegionId 0, which the request then sends as null.
    /// </summary>
    private ListBillingRegionResponse _billingRegion;
    private CustomerSelectionComponent _customerSelection;
    /// <summary>
    /// Set through AddComponentReferenceCapture during rendering. It stays null until the portal
    /// picker has rendered once, and RunReport refuses to run while it is null.
    /// </summary>
    private PortalSelectionComponent _portalSelection;


    /// <summary>
    /// Supplies the browser download used by SaveReport.
    /// </summary>
    [Inject]
    public required IBlazorDownloadFileService BlazorDownloadFileService { get; set; }

    /// <summary>
    /// Base-class hook for region readiness and region changes; firstLoad is not used here. The
    /// filter's region is set before GetData runs, and the first filtered portal is selected only
    /// after the list has loaded, because selecting earlier would pick from the previous region's
    /// list.
    /// </summary>
    protected override async Task OnRegionReadyOrChangedAsync(bool firstLoad)
    {
        _reportFilter.RegionId = GetCurrentRegionId();
        _currentRegionId = GetCurrentRegionIdOrDefault();
        await GetData();
        // An empty portal list leaves the previous selection, or the Id 0 placeholder, in place
        // instead of throwing from First().
        if (_portals.Count > 0)
        {
            _currentPortal= _portals.First();
        }
        // Forces a re-render so the pickers receive the new lists and selected portal.
        StateHasChanged();
    }

    /// <summary>
    /// Requests one page of 20 devices for the current region and keeps only those with TypeCode 1
    /// or 2. Billing regions are fetched, with the current region as parent, only when the device
    /// call returned data. If the device data is null, both lists keep their previous contents.
    /// </summary>
    private async Task GetData()
    {
        var result = await LinenHubClient.Devices.List(new()
        {
            RegionId = GetCurrentRegionIdOrDefault(),
            PageSize = 20
        });

        if (result.Data is not null)
        {
            _portals = result.Data.ToList();
            // Narrows the page of 20 devices, so the picker can end up with fewer than 20 portals,
            // or none.
            _portals = _portals.Where( x => x.TypeCode is 1 or 2).ToList();

            // Only replaced when its own Data is non-null; otherwise the old billing-region list
            // stays.
            var billingRegionResults = await LinenHubClient.BillingRegions.List(new ListBillingRegionRequest() { ParentRegionId = GetCurrentRegionIdOrDefault() });
            if (billingRegionResults.Data is not null)
            {
                _billingRegions = billingRegionResults.Data.ToList();
            }
        }
    }

    /// <summary>
    /// Callback from the portal picker. The id must be in _portals, otherwise First() throws
    /// InvalidOperationException. RunReport later overwrites PortalId with the picker's own
    /// PortalId, so the picker's value is the one sent.
    /// </summary>
    private void PortalChanged(int portalId)
    {
        _currentPortal = _portals.First(x => x.Id == portalId);
        _reportFilter.PortalId = portalId;
    }

    /// <summary>
    /// A null customer clears the customer filter, so the request then carries a null CustomerId.
    /// </summary>
    private void CustomerChanged(ListCustomersResponse customer)
    {
        _reportFilter.CustomerId = customer?.Id;
    }

    /// <summary>
    /// Builds the request from the filter and replaces the table with the result. The portal comes
    /// from the captured picker reference, so the method does nothing useful until the page has
    /// rendered once. The grid is emptied before the await so stale rows are not shown while the
    /// call runs.
    /// </summary>
    protected async Task RunReport()
    {
        // Guard for the period before the first render, when the component reference has not yet
        // been captured.
        if (_portalSelection is null)
        {
            SnackbarService.Add("Please select a portal", Severity.Error);
            return;
        }
        // Clearing _auditLogData as well keeps Save CSV from exporting the previous run while the
        // new request is pending.
        _auditLogData = null;
        _auditLogs.Clear();
        _reportFilter.PortalId = _portalSelection.PortalId;
        // Uses 0 for "no billing region" so the request builder can map it to null.
        _reportFilter.BillingRegionId = _billingRegion?.Id ?? 0;

        // Sentinel values become null so the server applies no filter for them: AuditCode 0
        // ("All"), empty Description and BillingRegionId 0. For example, picking Type "Door" sends
        // AuditCode 12, and leaving "All" sends null. Dates are formatted as year-month-day
        // strings. PageLimit carries the Limit select value (200 to 2000), and LogSeverity carries
        // the Level value (1 to 3).
        AuditLogRequest request = new AuditLogRequest()
        {
            PortalId = _reportFilter.PortalId,
            CustomerId = _reportFilter.CustomerId,
            AuditCode = _reportFilter.AuditCode != 0 ? _reportFilter.AuditCode : null,
            Description = string.IsNullOrEmpty(_reportFilter.Description) ? null : _reportFilter.Description,
            SortAsc = _reportFilter.SortAsc,
            FromDate = _reportFilter.FromDate.ToString("yyyy-MM-dd"),
            ToDate = _reportFilter.ToDate.ToString("yyyy-MM-dd"),
            PageLimit = _reportFilter.Limit,
            LogSeverity = _reportFilter.Severity,
            RegionId = _currentRegionId,
            BillingRegionId = _reportFilter.BillingRegionId != 0 ? _reportFilter.BillingRegionId : null
        };

        // The table shows only this one response. Further pages named by NextPageURI are not
        // fetched; they only raise the warning.
        _auditLogData = await LinenHubClient.Reports.GetAuditLogReport(request);
        _auditLogs = _auditLogData.Data;
        // A non-empty next-page URI means the server stopped at PageLimit with more rows left.
        // _eof becomes false, and the read-limit alert renders.
        _eof = String.IsNullOrEmpty(_auditLogData.Metadata.NextPageURI);
    }

    /// <summary>
    /// Exports the last response as CSV bytes under the filter's default file name. With no run
    /// yet, or with null bytes, it shows an error snackbar and downloads nothing.
    /// </summary>
    protected async Task SaveReport()
    {
        // The null-conditional call yields null before any run, which leads to the "No data to
        // save" branch.
        var bytes = _auditLogData?.ToCSVBytes();
        if (bytes is null)
        {
            SnackbarService.Add("No data to save", Severity.Error);
            return;
        }

        await BlazorDownloadFileService.DownloadFileAsync(_reportFilter.DefaultFilename, bytes);
    }

    /// <summary>
    /// Hand-written render tree with literal sequence numbers, which Blazor uses to match frames
    /// between renders. Each number must stay constant for its call site, so new frames need unused
    /// numbers. Gaps such as 26 and 36 are left free, and helpers reserve blocks of numbers. The
    /// top paper holds the filter grid, the toolbar and the optional warning, and the item below
    /// holds the results table.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", new RenderFragment(builder2 =>
        {
            builder2.OpenComponent<MudItem>(2);
            builder2.AddAttribute(3, "xs", 12);
            builder2.AddAttribute(4, "ChildContent", new RenderFragment(builder3 =>
            {
                builder3.OpenComponent<MudPaper>(5);
                builder3.AddAttribute(6, "Elevation", 25);
                builder3.AddAttribute(7, "Class", "pa-2");
                builder3.AddAttribute(8, "ChildContent", new RenderFragment(builder4 =>
                {
                    builder4.OpenComponent<MudGrid>(9);
                    builder4.AddAttribute(10, "Class", "ma-0 pa-1");
                    builder4.AddAttribute(11, "ChildContent", new RenderFragment(builder5 =>
                    {
                        builder5.OpenComponent<MudItem>(12);
                        builder5.AddAttribute(13, "xs", 12);
                        builder5.AddAttribute(14, "sm", 3);
                        builder5.AddAttribute(15, "Class", "ma-1 pa-0");
                        builder5.AddAttribute(16, "ChildContent", new RenderFragment(builder6 =>
                        {
                            builder6.OpenComponent<MudField>(17);
                            builder6.AddAttribute(18, "Label", "Portal");
                            builder6.AddAttribute(19, "Variant", Variant.Outlined);
                            builder6.AddAttribute(20, "ChildContent", new RenderFragment(builder7 =>
                            {
                                // The portal picker gets the current selection and list, and
                                // reports the chosen id to PortalChanged.
                                // EventCallback.Factory.Create with this re-renders this component
                                // after each callback.
                                builder7.OpenComponent<PortalSelectionComponent>(21);
                                builder7.AddAttribute(22, "SelectedPortal", _currentPortal);
                                builder7.AddAttribute(23, "Portals", _portals);
                                builder7.AddAttribute(24, "OnStateChange", EventCallback.Factory.Create<int>(this, PortalChanged));
                                // Captures the picker instance after it renders. RunReport reads
                                // PortalId from this reference.
                                builder7.AddComponentReferenceCapture(25, value => _portalSelection = (PortalSelectionComponent)value);
                                builder7.CloseComponent();
                            }));
                            builder6.CloseComponent();
                        }));
                        builder5.CloseComponent();

                        builder5.OpenComponent<MudItem>(27);
                        builder5.AddAttribute(28, "xs", 12);
                        builder5.AddAttribute(29, "sm", 5);
                        builder5.AddAttribute(30, "Class", "ma-1 pa-0");
                        builder5.AddAttribute(31, "ChildContent", new RenderFragment(builder6 =>
                        {
                            builder6.OpenComponent<CustomerSelectionComponent>(32);
                            // The customer picker is scoped by the filter's region, which
                            // OnRegionReadyOrChangedAsync sets before loading data.
                            builder6.AddAttribute(33, "RegionId", _reportFilter.RegionId);
                            builder6.AddAttribute(34, "CustomerChanged", EventCallback.Factory.Create<ListCustomersResponse>(this, CustomerChanged));
                            builder6.AddComponentReferenceCapture(35, value => _customerSelection = (CustomerSelectionComponent)value);
                            builder6.CloseComponent();
                        }));
                        builder5.CloseComponent();

                        builder5.OpenComponent<MudItem>(37);
                        builder5.AddAttribute(38, "xs", 12);
                        builder5.AddAttribute(39, "sm", 2);
                        builder5.AddAttribute(40, "Class", "ma-1 pa-0");
                        builder5.AddAttribute(41, "ChildContent", new RenderFragment(builder6 =>
                        {
                            builder6.OpenComponent<BillingRegionSelectionComponent>(42);
                            builder6.AddAttribute(43, "BillingRegions", _billingRegions);
                            builder6.AddAttribute(44, "BillingRegion", _billingRegion);
                            // The lambda only stores the chosen billing region. It is mapped into
                            // the filter when the report runs.
                            builder6.AddAttribute(45, "BillingRegionChanged", EventCallback.Factory.Create<ListBillingRegionResponse>(this, value => _billingRegion = value));
                            builder6.CloseComponent();
                        }));
                        builder5.CloseComponent();

                        builder5.OpenComponent<MudItem>(47);
                        builder5.AddAttribute(48, "xs", 12);
                        builder5.AddAttribute(49, "sm", 5);
                        builder5.AddAttribute(50, "Class", "ma-1 pa-0");
                        builder5.AddAttribute(51, "ChildContent", new RenderFragment(builder6 =>
                        {
                            builder6.OpenComponent<MudField>(52);
                            builder6.AddAttribute(53, "Label", "Reporting Period");
                            builder6.AddAttribute(54, "Variant", Variant.Outlined);
                            builder6.AddAttribute(55, "ChildContent", new RenderFragment(builder7 =>
                            {
                                builder7.OpenComponent<MudDateRangePicker>(56);
                                builder7.AddAttribute(57, "DateFormat", Constants.ShortDateFormat);
                                builder7.AddAttribute(58, "DateRange", _reportFilter.ReportDateRange);
                                // Stores the picked range in the filter. RunReport reads FromDate
                                // and ToDate from the filter.
                                builder7.AddAttribute(59, "DateRangeChanged", EventCallback.Factory.Create<DateRange>(this, value => _reportFilter.ReportDateRange = value));
                                builder7.CloseComponent();

                                builder7.OpenComponent<MudGrid>(61);
                                builder7.AddAttribute(62, "Class", "pa-2");
                                builder7.AddAttribute(63, "ChildContent", new RenderFragment(builder8 =>
                                {
                                    builder8.OpenComponent<MudItem>(64);
                                    builder8.AddAttribute(65, "xs", 6);
                                    builder8.AddAttribute(66, "Class", "my-0 pa-1");
                                    builder8.AddAttribute(67, "ChildContent", new RenderFragment(builder9 =>
                                    {
                                        builder9.OpenComponent<MudTimePicker>(68);
                                        builder9.AddAttribute(69, "Label", "From time");
                                        builder9.AddAttribute(70, "Time", _reportFilter.ReportFromTime);
                                        // Nullable TimeSpan, so a cleared picker stores null in
                                        // the filter.
                                        builder9.AddAttribute(71, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => _reportFilter.ReportFromTime = value));
                                        builder9.CloseComponent();
                                    }));
                                    builder8.CloseComponent();

                                    builder8.OpenComponent<MudItem>(73);
                                    builder8.AddAttribute(74, "xs", 6);
                                    builder8.AddAttribute(75, "Class", "my-0 pa-1");
                                    builder8.AddAttribute(76, "ChildContent", new RenderFragment(builder9 =>
                                    {
                                        builder9.OpenComponent<MudTimePicker>(77);
                                        builder9.AddAttribute(78, "Label", "To time");
                                        builder9.AddAttribute(79, "Time", _reportFilter.ReportToTime);
                                        builder9.AddAttribute(80, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => _reportFilter.ReportToTime = value));
                                        builder9.CloseComponent();
                                    }));
                                    builder8.CloseComponent();
                                }));
                                builder7.CloseComponent();
                            }));
                            builder6.CloseComponent();
                        }));
                        builder5.CloseComponent();

                        builder5.OpenComponent<MudItem>(82);
                        builder5.AddAttribute(83, "xs", 12);
                        builder5.AddAttribute(84, "sm", 3);
                        builder5.AddAttribute(85, "Class", "ma-1 pa-0");
                        builder5.AddAttribute(86, "ChildContent", new RenderFragment(builder6 =>
                        {
                            builder6.OpenComponent<MudGrid>(87);
                            builder6.AddAttribute(88, "Class", "pa-2");
                            builder6.AddAttribute(89, "ChildContent", new RenderFragment(builder7 =>
                            {
                                builder7.OpenComponent<MudItem>(90);
                                builder7.AddAttribute(91, "xs", 12);
                                builder7.AddAttribute(92, "Class", "ma-1 pa-0");
                                builder7.AddAttribute(93, "ChildContent", new RenderFragment(builder8 =>
                                {
                                    builder8.OpenComponent<MudSelect<int>>(94);
                                    builder8.AddAttribute(95, "Label", "Level");
                                    builder8.AddAttribute(96, "Variant", Variant.Outlined);
                                    builder8.AddAttribute(97, "Value", _reportFilter.Severity);
                                    builder8.AddAttribute(98, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _reportFilter.Severity = value));
                                    builder8.AddAttribute(99, "ChildContent", new RenderFragment(builder9 =>
                                    {
                                        // AddSelectItem uses four sequence numbers per item, so
                                        // consecutive calls step by 5 (100, 105, 110). Each option
                                        // value becomes _reportFilter.Severity and is sent as
                                        // LogSeverity.
                                        AddSelectItem(builder9, 100, 1, "Mininum (Errors+Warnings)");
                                        AddSelectItem(builder9, 105, 2, "Normal");
                                        AddSelectItem(builder9, 110, 3, "Verbose (Debug)");
                                    }));
                                    builder8.CloseComponent();
                                }));
                                builder7.CloseComponent();

                                builder7.OpenComponent<MudItem>(115);
                                builder7.AddAttribute(116, "xs", 12);
                                builder7.AddAttribute(117, "Class", "ma-1 pa-0");
                                builder7.AddAttribute(118, "ChildContent", new RenderFragment(builder8 =>
                                {
                                    builder8.OpenComponent<MudSelect<int>>(119);
                                    builder8.AddAttribute(120, "Label", "Type");
                                    builder8.AddAttribute(121, "Variant", Variant.Outlined);
                                    builder8.AddAttribute(122, "Value", _reportFilter.AuditCode);
                                    builder8.AddAttribute(123, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _reportFilter.AuditCode = value));
                                    builder8.AddAttribute(124, "ChildContent", new RenderFragment(builder9 =>
                                    {
                                        // Option values are not contiguous and are sent as
                                        // AuditCode as they stand. The 0 "All" entry is mapped to
                                        // null in RunReport.
                                        AddSelectItem(builder9, 125, 0, "All");
                                        AddSelectItem(builder9, 130, 1, "Log");
                                        AddSelectItem(builder9, 135, 2, "Status");
                                        AddSelectItem(builder9, 140, 7, "Portal");
                                        AddSelectItem(builder9, 145, 8, "Customer");
                                        AddSelectItem(builder9, 150, 9, "Staff");
                                        AddSelectItem(builder9, 155, 11, "Camera");
                                        AddSelectItem(builder9, 160, 12, "Door");
                                        AddSelectItem(builder9, 165, 13, "Keypad");
                                        AddSelectItem(builder9, 170, 14, "Reader");
                                        AddSelectItem(builder9, 175, 15, "Kiosk");
                                    }));
                                    builder8.CloseComponent();
                                }));
                                builder7.CloseComponent();
                            }));
                            builder6.CloseComponent();
                        }));
                        builder5.CloseComponent();

                        builder5.OpenComponent<MudItem>(180);
                        builder5.AddAttribute(181, "xs", 12);
                        builder5.AddAttribute(182, "sm", 3);
                        builder5.AddAttribute(183, "Class", "ma-1 pa-0");
                        builder5.AddAttribute(184, "ChildContent", new RenderFragment(builder6 =>
                        {
                            builder6.OpenComponent<MudGrid>(185);
                            builder6.AddAttribute(186, "Class", "pa-2");
                            builder6.AddAttribute(187, "ChildContent", new RenderFragment(builder7 =>
                            {
                                builder7.OpenComponent<MudItem>(188);
                                builder7.AddAttribute(189, "xs", 7);
                                builder7.AddAttribute(190, "Class", "ma-1 pa-0 pr-1");
                                builder7.AddAttribute(191, "ChildContent", new RenderFragment(builder8 =>
                                {
                                    builder8.OpenComponent<MudField>(192);
                                    builder8.AddAttribute(193, "Label", "Sort Ascending");
                                    builder8.AddAttribute(194, "Variant", Variant.Outlined);
                                    builder8.AddAttribute(195, "ChildContent", new RenderFragment(builder9 =>
                                    {
                                        // The switch writes straight to SortAsc, which RunReport
                                        // passes through unchanged.
                                        builder9.OpenComponent<MudSwitch<bool>>(196);
                                        builder9.AddAttribute(197, "Color", Color.Primary);
                                        builder9.AddAttribute(198, "Value", _reportFilter.SortAsc);
                                        builder9.AddAttribute(199, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _reportFilter.SortAsc = value));
                                        builder9.CloseComponent();
                                    }));
                                    builder8.CloseComponent();
                                }));
                                builder7.CloseComponent();

                                builder7.OpenComponent<MudItem>(201);
                                builder7.AddAttribute(202, "xs", 4);
                                builder7.AddAttribute(203, "Class", "ma-1 pa-0");
                                builder7.AddAttribute(204, "ChildContent", new RenderFragment(builder8 =>
                                {
                                    // Server read limit per run. Items again step by 5 because
                                    // each uses four sequence numbers.
                                    builder8.OpenComponent<MudSelect<int>>(205);
                                    builder8.AddAttribute(206, "Label", "Limit");
                                    builder8.AddAttribute(207, "Variant", Variant.Outlined);
                                    builder8.AddAttribute(208, "Value", _reportFilter.Limit);
                                    builder8.AddAttribute(209, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _reportFilter.Limit = value));
                                    builder8.AddAttribute(210, "ChildContent", new RenderFragment(builder9 =>
                                    {
                                        AddSelectItem(builder9, 211, 200, "200");
                                        AddSelectItem(builder9, 216, 500, "500");
                                        AddSelectItem(builder9, 221, 1000, "1000");
                                        AddSelectItem(builder9, 226, 2000, "2000");
                                    }));
                                    builder8.CloseComponent();
                                }));
                                builder7.CloseComponent();

                                builder7.OpenComponent<MudItem>(231);
                                builder7.AddAttribute(232, "xs", 12);
                                builder7.AddAttribute(233, "Class", "ma-1 pa-0");
                                builder7.AddAttribute(234, "ChildContent", new RenderFragment(builder8 =>
                                {
                                    builder8.OpenComponent<MudTextField<string>>(235);
                                    builder8.AddAttribute(236, "Label", "Description");
                                    builder8.AddAttribute(237, "Variant", Variant.Outlined);
                                    builder8.AddAttribute(238, "Adornment", Adornment.End);
                                    builder8.AddAttribute(239, "AdornmentIcon", Icons.Material.Filled.Search);
                                    // Immediate updates Description on every keystroke rather than
                                    // on blur, so Run Report always sees the current text.
                                    builder8.AddAttribute(240, "Immediate", true);
                                    builder8.AddAttribute(241, "Value", _reportFilter.Description);
                                    builder8.AddAttribute(242, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _reportFilter.Description = value));
                                    builder8.CloseComponent();
                                }));
                                builder7.CloseComponent();
                            }));
                            builder6.CloseComponent();
                        }));
                        builder5.CloseComponent();
                    }));
                    builder4.CloseComponent();

                    // The spacer pushes both buttons to the right. Save CSV exports the last
                    // response, and Run Report fetches a new one.
                    builder4.OpenComponent<MudToolBar>(244);
                    builder4.AddAttribute(245, "Class", "pr-8");
                    builder4.AddAttribute(246, "ChildContent", new RenderFragment(builder5 =>
                    {
                        builder5.OpenComponent<MudSpacer>(247);
                        builder5.CloseComponent();

                        builder5.OpenComponent<MudButton>(249);
                        builder5.AddAttribute(250, "Class", "mr-4");
                        builder5.AddAttribute(251, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveReport));
                        builder5.AddAttribute(252, "Variant", Variant.Outlined);
                        builder5.AddAttribute(253, "StartIcon", Icons.Material.Outlined.Save);
                        builder5.AddAttribute(254, "Color", Color.Primary);
                        builder5.AddAttribute(255, "ChildContent", new RenderFragment(builder6 => builder6.AddContent(256, "Save CSV")));
                        builder5.CloseComponent();

                        builder5.OpenComponent<MudButton>(258);
                        builder5.AddAttribute(259, "Class", "mr-4");
                        builder5.AddAttribute(260, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RunReport));
                        builder5.AddAttribute(261, "Variant", Variant.Filled);
                        builder5.AddAttribute(262, "StartIcon", Icons.Material.Filled.Refresh);
                        builder5.AddAttribute(263, "Color", Color.Primary);
                        builder5.AddAttribute(264, "ChildContent", new RenderFragment(builder6 => builder6.AddContent(265, "Run Report")));
                        builder5.CloseComponent();
                    }));
                    builder4.CloseComponent();

                    // Shown only after a run whose response had a next-page URI. It is hidden
                    // again on the next run that returns no such URI.
                    if (!_eof)
                    {
                        builder4.OpenComponent<MudAlert>(266);
                        builder4.AddAttribute(267, "Severity", Severity.Warning);
                        builder4.AddAttribute(268, "ChildContent", new RenderFragment(builder5 => builder5.AddContent(269, "Read limit reached. Increase limit value or add filters to reduce entries retrieved.")));
                        builder4.CloseComponent();
                    }
                }));
                builder3.CloseComponent();
            }));
            builder2.CloseComponent();

            builder2.OpenComponent<MudItem>(271);
            builder2.AddAttribute(272, "xs", 12);
            builder2.AddAttribute(273, "ChildContent", new RenderFragment(builder3 =>
            {
                // Binds to _auditLogs, which RunReport replaces. RowsPerPage 20 pages the fetched
                // rows in the browser and is separate from the server Limit.
                builder3.OpenComponent<MudTable<AuditLogResponse.AuditLogData>>(274);
                builder3.AddAttribute(275, "Items", _auditLogs);
                builder3.AddAttribute(276, "Hover", true);
                builder3.AddAttribute(277, "Dense", true);
                builder3.AddAttribute(278, "RowsPerPage", 20);
                builder3.AddAttribute(279, "ColGroup", new RenderFragment(builder4 =>
                {
                    // Static column widths, emitted as raw markup inside the table's colgroup.
                    builder4.AddMarkupContent(280, "<col style=\"width:180px;\">\r\n                <col style=\"width:180px;\">\r\n                <col style=\"width:50px;\">\r\n                <col style=\"width:300px;\">\r\n                <col style=\"width:auto;\">");
                }));
                builder3.AddAttribute(281, "HeaderContent", new RenderFragment(builder4 =>
                {
                    // AddHeader uses four sequence numbers, so calls step by 5 (282, 287, …, 307).
                    AddHeader(builder4, 282, "Date");
                    AddHeader(builder4, 287, "Time");
                    AddHeader(builder4, 292, "Level");
                    AddHeader(builder4, 297, "Customer");
                    AddHeader(builder4, 302, "Billing Region");
                    AddHeader(builder4, 307, "Description");
                }));
                // AddCell uses five sequence numbers, so cells step by 6 (312, 318, …, 342). The
                // sequence numbers are the same for every row because each row is a separate
                // fragment.
                builder3.AddAttribute(311, "RowTemplate", new RenderFragment<AuditLogResponse.AuditLogData>(context => builder4 =>
                {
                    // A null TimeStamp makes both the date and time cells null, and they render
                    // empty.
                    AddCell(builder4, 312, "Date", context.TimeStamp?.Date.ToShortDateString());
                    AddCell(builder4, 318, "Time", context.TimeStamp?.ToShortTimeString());
                    AddCell(builder4, 324, "Severity", context.Severity);
                    AddCell(builder4, 330, "CCode", context.CustomerName);
                    // Looks the id up in a shared map and shows an empty string when the id is not
                    // a key, so unknown ids do not throw.
                    AddCell(builder4, 336, "CCode", Constants.BillingRegionToName.ContainsKey(context.BillingRegionId) ? Constants.BillingRegionToName[context.BillingRegionId].RegionName : "");
                    AddCell(builder4, 342, "Description", context.Description);
                }));
                builder3.AddAttribute(347, "PagerContent", new RenderFragment(builder4 =>
                {
                    builder4.OpenComponent<MudTablePager>(348);
                    builder4.CloseComponent();
                }));
                builder3.CloseComponent();
            }));
            builder2.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one MudSelectItem&lt;int&gt;, using sequence through sequence + 3 for the component,
    /// its Value, its ChildContent and the text. Callers must space calls at least 4 apart; 5 is
    /// used throughout.
    /// </summary>
    private static void AddSelectItem(RenderTreeBuilder builder, int sequence, int value, string text)
    {
        builder.OpenComponent<MudSelectItem<int>>(sequence);
        builder.AddAttribute(sequence + 1, "Value", value);
        builder.AddAttribute(sequence + 2, "ChildContent", new RenderFragment(content => content.AddContent(sequence + 3, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits a MudTh header with horizontal padding, using sequence through sequence + 3. Callers
    /// space calls 5 apart.
    /// </summary>
    private static void AddHeader(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "Class", "px-2");
        builder.AddAttribute(sequence + 2, "ChildContent", new RenderFragment(content => content.AddContent(sequence + 3, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits a MudTd whose DataLabel names the cell in MudBlazor's stacked mobile layout. It uses
    /// sequence through sequence + 4, so callers must step by at least 5; 6 is used. The value is
    /// passed as object, so AddContent renders strings, numbers or null (nothing).
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string dataLabel, object? value)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddAttribute(sequence + 1, "DataLabel", dataLabel);
        builder.AddAttribute(sequence + 2, "Class", "px-2");
        builder.AddAttribute(sequence + 3, "ChildContent", new RenderFragment(content => content.AddContent(sequence + 4, value)));
        builder.CloseComponent();
    }
}
