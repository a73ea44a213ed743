/*
 * Renders a fixed-height card that lists portal statuses, choosing one of three displays from the
 * Statuses parameter on each render. A null list draws six placeholder skeleton bars. An empty
 * list draws a "not ready" message. Otherwise each entry goes to a DeviceStatusAlert with its name
 * shown. The card and its scrolling inner area both take their heights from the Height parameter.
 * The dashboard page passes a null list while its data is loading, which produces the skeleton
 * display.
 */
using Common.Contracts.Dashboard;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace AdminSite.Features.Dashboard.Components
{

    [Authorize]
    public class PortalStatusListComponent : ComponentBase
    {
        /// <summary>
        /// Defaults to an empty list, so a parent that never sets it gets the "not ready" message;
        /// only an explicit null selects the skeleton placeholders.
        /// </summary>
        [Parameter]
        public List<PortalDetails> Statuses { get; set; } = new();

        /// <summary>
        /// Card height in pixels; the inner scroll area is made 60 pixels shorter to leave room for
        /// the header.
        /// </summary>
        [Parameter]
        public int? Height { get; set; } = 300;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(0);
            builder.AddComponentParameter(1, "Elevation", 2);
            builder.AddComponentParameter(2, "Style", $"height: {Height}px;");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(builder2 =>
            {
                builder2.OpenComponent<MudCardHeader>(4);
                builder2.AddComponentParameter(5, "Class", "pa-2");
                builder2.AddAttribute(6, "CardHeaderContent", (RenderFragment)(builder3 =>
                {
                    builder3.OpenComponent<MudText>(7);
                    builder3.AddComponentParameter(8, "Typo", Typo.h6);
                    builder3.AddAttribute(9, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.AddContent(10, "Portal Status");
                    }));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
                builder2.AddMarkupContent(11, "\r\n    ");
                builder2.OpenComponent<MudCardContent>(12);
                builder2.AddComponentParameter(13, "Class", "px-3 pb-4 pt-1");
                builder2.AddAttribute(14, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.OpenElement(15, "div");
                    builder3.AddAttribute(16, "class", "ma-0");
                    
                    // Lifted nullable arithmetic: a null Height stays null instead of throwing,
                    // and the default 300 becomes 240, giving a 240px inner area that scrolls when
                    // the entries exceed it.
                    int? heightMinusPadding = Height == null ? null : (Height - 60);
                    builder3.AddAttribute(17, "style", $"height: {heightMinusPadding}px; overflow: auto;");
                    // Null is tested before Count so the empty-list branch never reads Count on a
                    // null list; null is treated as data still loading.
                    if (Statuses == null)
                    {
                        // Six identical 30px rectangle skeletons stand in for list rows; each has
                        // its own sequence numbers because each sits at a separate source
                        // position.
                        builder3.OpenComponent<MudSkeleton>(18);
                        builder3.AddComponentParameter(19, "SkeletonType", SkeletonType.Rectangle);
                        builder3.AddComponentParameter(20, "Class", "my-2 mr-2");
                        builder3.AddComponentParameter(21, "Height", "30px");
                        builder3.CloseComponent();
                        builder3.AddMarkupContent(22, "\r\n                ");
                        builder3.OpenComponent<MudSkeleton>(23);
                        builder3.AddComponentParameter(24, "SkeletonType", SkeletonType.Rectangle);
                        builder3.AddComponentParameter(25, "Class", "my-2 mr-2");
                        builder3.AddComponentParameter(26, "Height", "30px");
                        builder3.CloseComponent();
                        builder3.AddMarkupContent(27, "\r\n                ");
                        builder3.OpenComponent<MudSkeleton>(28);
                        builder3.AddComponentParameter(29, "SkeletonType", SkeletonType.Rectangle);
                        builder3.AddComponentParameter(30, "Class", "my-2 mr-2");
                        builder3.AddComponentParameter(31, "Height", "30px");
                        builder3.CloseComponent();
                        builder3.AddMarkupContent(32, "\r\n                ");
                        builder3.OpenComponent<MudSkeleton>(33);
                        builder3.AddComponentParameter(34, "SkeletonType", SkeletonType.Rectangle);
                        builder3.AddComponentParameter(35, "Class", "my-2 mr-2");
                        builder3.AddComponentParameter(36, "Height", "30px");
                        builder3.CloseComponent();
                        builder3.AddMarkupContent(37, "\r\n                ");
                        builder3.OpenComponent<MudSkeleton>(38);
                        builder3.AddComponentParameter(39, "SkeletonType", SkeletonType.Rectangle);
                        builder3.AddComponentParameter(40, "Class", "my-2 mr-2");
                        builder3.AddComponentParameter(41, "Height", "30px");
                        builder3.CloseComponent();
                        builder3.AddMarkupContent(42, "\r\n                ");
                        builder3.OpenComponent<MudSkeleton>(43);
                        builder3.AddComponentParameter(44, "SkeletonType", SkeletonType.Rectangle);
                        builder3.AddComponentParameter(45, "Class", "my-2 mr-2");
                        builder3.AddComponentParameter(46, "Height", "30px");
                        builder3.CloseComponent();
                    }
                    else if (Statuses.Count == 0)
                    {
                        // An empty but non-null list means data arrived with no portals, so a
                        // message is shown instead of skeletons.
                        builder3.OpenComponent<MudText>(47);
                        builder3.AddAttribute(48, "ChildContent", (RenderFragment)(builder4 =>
                        {
                            builder4.AddContent(49, "Portal status not ready");
                        }));
                        builder3.CloseComponent();
                    }
                    else
                    {
                        // Sequence numbers are fixed per source position, not per item, so every
                        // DeviceStatusAlert here reuses 50 to 52 and Blazor's diff matches the
                        // entries by their position in the list.
                        foreach (var portalStatus in Statuses)
                        {
                            builder3.OpenComponent<AdminSite.Features.Devices.Components.DeviceStatusAlert>(50);
                            builder3.AddComponentParameter(51, "PortalDetails", portalStatus);
                            // IncludeName is always true here, so every alert in this list is
                            // rendered with its name.
                            builder3.AddComponentParameter(52, "IncludeName", true);
                            builder3.CloseComponent();
                        }
                    }
                    builder3.CloseElement();
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
