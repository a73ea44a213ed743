/*
 * Shows recent customer events in a fixed-height MudBlazor card whose body picks one of three
 * states: six skeleton placeholders while Events is null, a "No recent events" text when the list
 * is empty, or a dense tree with one node per event. Each event node is labelled by EventDesc and
 * gets one child node per EventSummary entry, shown as key and value. Height sets the card size
 * and, less a fixed 60 pixels for the header, the height of the scrollable body.
 */
using Common.Contracts;
using Common.Contracts.Events;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace AdminSite.Components
{
    /// <summary>
    /// Component to show a MudTreeView for events
    /// </summary>
    [Authorize]
    public class EventTreeComponent : ComponentBase
    {
        /// <summary>
        /// Null means still loading and an empty list means nothing to show; the render treats the
        /// two differently.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public List<ListEventSummaryResponse> Events { get; set; }

        /// <summary>
        /// Card height in pixels; with the default 300 the body div gets 240px.
        /// </summary>
        [Parameter]
        public int? Height { get; set; } = 300;

        /// <summary>
        /// Builds a node label from the event's caption, device, customer code and customer name,
        /// in the form "caption device - (code) name".
        /// </summary>
        private string EventDesc(ListEventSummaryResponse ev)
        {
            return $"{ev.DateTimeCaption} {ev.DeviceName} - ({ev.CustomerCode}) {ev.CustomerName}";
        }

        /// <summary>
        /// Sequence numbers are literal constants per source position so the diff can match frames
        /// between renders; numbers inside loops repeat for every item on purpose.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(0);
            builder.AddAttribute(1, "Elevation", 2);
            builder.AddAttribute(2, "Style", $"height: {Height}px;");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<MudCardHeader>(4);
                cardBuilder.AddAttribute(5, "Class", "pa-2");
                cardBuilder.AddAttribute(6, "CardHeaderContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenComponent<MudText>(7);
                    headerBuilder.AddAttribute(8, "Typo", Typo.h6);
                    headerBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(10, "Recent Customer Events");
                    }));
                    headerBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();

                cardBuilder.OpenComponent<MudCardContent>(11);
                cardBuilder.AddAttribute(12, "Class", "pa-1");
                cardBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenElement(14, "div");
                    contentBuilder.AddAttribute(15, "class", "ma-0");
                    // Subtracts 60 pixels for the header so only this div scrolls, e.g. Height 300
                    // gives a 240px body with overflow: auto.
                    contentBuilder.AddAttribute(16, "style", $"height: {Height - 60}px; overflow: auto;");
                    // Null is checked before Count, which both picks the loading state and keeps
                    // Count from being read on a null list.
                    if (Events == null)
                    {
                        // Six identical 30px rectangles stand in for rows until the parent
                        // supplies Events.
                        for (int i = 0; i < 6; i++)
                        {
                            contentBuilder.OpenComponent<MudSkeleton>(17);
                            contentBuilder.AddAttribute(18, "SkeletonType", SkeletonType.Rectangle);
                            contentBuilder.AddAttribute(19, "Class", "my-2 mr-2");
                            contentBuilder.AddAttribute(20, "Height", "30px");
                            contentBuilder.CloseComponent();
                        }
                    }
                    else if (Events.Count == 0)
                    {
                        contentBuilder.OpenComponent<MudText>(21);
                        contentBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            textBuilder.AddContent(23, "No recent events");
                        }));
                        contentBuilder.CloseComponent();
                    }
                    else
                    {
                        contentBuilder.OpenComponent<MudTreeView<string>>(24);
                        contentBuilder.AddAttribute(25, "Dense", true);
                        contentBuilder.AddAttribute(26, "ChildContent", (RenderFragment)(treeBuilder =>
                        {
                            foreach (var item in Events)
                            {
                                treeBuilder.OpenComponent<MudTreeViewItem<string>>(27);
                                treeBuilder.AddAttribute(28, "Value", EventDesc(item));
                                treeBuilder.AddAttribute(29, "ChildContent", (RenderFragment)(itemBuilder =>
                                {
                                    // Events without a summary still render as leaf nodes with no
                                    // children.
                                    if (item.EventSummary != null)
                                    {
                                        foreach (var entry in item.EventSummary)
                                        {
                                            itemBuilder.OpenComponent<MudTreeViewItem<string>>(30);
                                            // Each summary entry is flattened into one "Key:
                                            // Value" string, e.g. key A with value 1 shows as "A:
                                            // 1".
                                            itemBuilder.AddAttribute(31, "Value", $"{entry.Key}: {entry.Value}");
                                            itemBuilder.CloseComponent();
                                        }
                                    }
                                }));
                                treeBuilder.CloseComponent();
                            }
                        }));
                        contentBuilder.CloseComponent();
                    }
                    contentBuilder.CloseElement();
                }));
                cardBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
