/*
 * Builds the dashboard home page. Each time OnRegionReadyOrChangedAsync runs, it clears its cached
 * data, fetches dashboard figures and event summaries for the selected regions, and derives a
 * combined seven-day event series. The render shows three change-over-time charts fed from the
 * pickup, dropoff and combined arrays, then a portal status panel and an event tree. Fields stay
 * null until their fetch completes, and the child components read those nulls as loading or
 * missing data.
 */
using AdminSite.Components;
using AdminSite.Components.Charts;
using AdminSite.Features.Dashboard.Components;
using AdminSite.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;


namespace AdminSite.Features.Dashboard
{
    /// <summary>
    /// Served at the site root; both authorization attributes apply, so a user must be
    /// authenticated and must also satisfy the read:dashboard policy.
    /// </summary>
    [Route("/")]
    [Authorize]
    [Authorize(Policy = "read:dashboard")]
    public class Dashboard : LinenHubComponentBase
    {
        /// <summary>
        /// Null until the dashboard fetch returns, and reset to null on every reload.
        /// </summary>
        private Common.Contracts.Dashboard.GetDashboardResponse _dashboardData;
        /// <summary>
        /// Stays null when the summaries call returns no data, in which case the event tree
        /// receives null.
        /// </summary>
        private List<Common.Contracts.Events.ListEventSummaryResponse> _events = null;

        ///Change over time of Last 7 days events
        private int[] Last7DaysAllEvents { get; set; }
        /// <summary>
        /// Pickup counts per day, taken straight from the dashboard response; null when there is no
        /// response.
        /// </summary>
        private int[] Last7DaysPickupEvents { get; set; }
        /// <summary>
        /// Filled from the response's dropoff series and charted under the title "Return Events".
        /// </summary>
        private int[] Last7DaysSoilEvents { get; set; }
        
        /// <summary>
        /// firstLoad is not consulted; every call clears both data fields first, so figures from
        /// the previous region are not shown during the new fetch, and then reloads everything.
        /// </summary>
        protected override async Task OnRegionReadyOrChangedAsync(bool firstLoad)
        {
            _dashboardData = null;
            _events = null;

            await GetData();
        }

        //Sum up both soil and pickup events
        private void SumEvents()
        {
            //Each element of array is a number of events for that day
            Last7DaysPickupEvents = _dashboardData?.Last7DaysPickupEvents;
            Last7DaysSoilEvents = _dashboardData?.Last7DaysDropoffEvents;
            // Cleared up front so an early return below leaves no combined series from an earlier
            // load; otherwise the sum is element-wise, e.g. pickups [2, 0, 5] and dropoffs [1, 3,
            // 4] give [3, 3, 9].
            Last7DaysAllEvents = null;
            
            //Validate array
            if (Last7DaysPickupEvents == null || Last7DaysSoilEvents == null || Last7DaysPickupEvents.Length != Last7DaysSoilEvents.Length)
                return;
            //Prepare final array
            Last7DaysAllEvents = new int[Last7DaysPickupEvents.Length];
            
            //Calculate new array
            for (var i = 0; i < Last7DaysPickupEvents.Length; i++)
                Last7DaysAllEvents[i] = Last7DaysSoilEvents[i] + Last7DaysPickupEvents[i];
        }

        /// <summary>
        /// Dashboard figures and event summaries are fetched one after the other, and the event
        /// call runs even when no dashboard request was made.
        /// </summary>
        private async Task GetData()
        {
            // With all regions selected, the request lists every allowed region id; with a current
            // region, only that id; with neither, no request is made and _dashboardData stays null
            // from the reset.
            if (IsAllRegionSelected())
            {
                var regionIds = AllowedRegions.Select(r => r.Id).ToList();
                _dashboardData = await LinenHubClient.Dashboard.Get(request: new() { RegionIds = regionIds });
            }
            else if (CurrentRegion != null)
            {
                _dashboardData = await LinenHubClient.Dashboard.Get(request: new() { RegionIds = new List<int> { CurrentRegion.Id } });
            }

            // The event summaries are scoped by GetCurrentRegionIdOrDefault rather than by the
            // region list above, and only enabled items are requested.
            var eventResult = await LinenHubClient.Events.ListSummaries(new() { RegionId = GetCurrentRegionIdOrDefault(), Enabled = true });
            if (eventResult.Data != null)
                _events = (eventResult.Data).ToList();

            // Must run after the dashboard data is set, since the combined series is derived from
            // it. If either series is missing or the lengths differ, the combined array is null.
            SumEvents();
        }

        /// <summary>
        /// Layout uses MudBlazor's 12-column grid: on medium screens the three charts take 4
        /// columns each to fill one row and the two panels take 6 each, while xs 12 stacks every
        /// item on small screens.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddComponentParameter(1, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(builder2 =>
            {
                builder2.OpenComponent<MudGrid>(3);
                builder2.AddAttribute(4, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.OpenComponent<MudItem>(5);
                    builder3.AddComponentParameter(6, "md", 4);
                    builder3.AddComponentParameter(7, "xs", 12);
                    builder3.AddAttribute(8, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenComponent<ChangeOverTime>(9);
                        builder4.AddComponentParameter(10, "Color", Color.Primary);
                        builder4.AddComponentParameter(11, "Title", "Pickup Events");
                        builder4.AddComponentParameter(12, "Data", Last7DaysPickupEvents);
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();
                    builder3.AddMarkupContent(13, "\r\n        ");
                    builder3.OpenComponent<MudItem>(14);
                    builder3.AddComponentParameter(15, "md", 4);
                    builder3.AddComponentParameter(16, "xs", 12);
                    builder3.AddAttribute(17, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenComponent<ChangeOverTime>(18);
                        builder4.AddComponentParameter(19, "Color", Color.Secondary);
                        builder4.AddComponentParameter(20, "Title", "Return Events");
                        builder4.AddComponentParameter(21, "Data", Last7DaysSoilEvents);
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();
                    builder3.AddMarkupContent(22, "\r\n        ");
                    builder3.OpenComponent<MudItem>(23);
                    builder3.AddComponentParameter(24, "md", 4);
                    builder3.AddComponentParameter(25, "xs", 12);
                    builder3.AddAttribute(26, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenComponent<ChangeOverTime>(27);
                        builder4.AddComponentParameter(28, "Color", Color.Success);
                        builder4.AddComponentParameter(29, "Title", "All Events");
                        builder4.AddComponentParameter(30, "Data", Last7DaysAllEvents);
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();
                    builder3.AddMarkupContent(31, "\r\n        ");
                    builder3.OpenComponent<MudItem>(32);
                    builder3.AddComponentParameter(33, "md", 6);
                    builder3.AddComponentParameter(34, "xs", 12);
                    builder3.AddAttribute(35, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenComponent<PortalStatusListComponent>(36);
                        builder4.AddComponentParameter(37, "Height", 300);
                        // Null-conditional access passes null while _dashboardData is null, which
                        // selects the portal list's skeleton display rather than its empty-list
                        // message.
                        builder4.AddComponentParameter(38, "Statuses", _dashboardData?.PortalStatuses);
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();
                    builder3.AddMarkupContent(39, "\r\n        ");
                    builder3.OpenComponent<MudItem>(40);
                    builder3.AddComponentParameter(41, "md", 6);
                    builder3.AddComponentParameter(42, "xs", 12);
                    builder3.AddAttribute(43, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        // Both lower panels receive 300 as Height, so they match each other in
                        // their row.
                        builder4.OpenComponent<EventTreeComponent>(44);
                        builder4.AddComponentParameter(45, "Height", 300);
                        builder4.AddComponentParameter(46, "Events", _events);
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
