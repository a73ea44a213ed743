/*
 * Shows a fixed-height card with a timeline of customer events around an adjustment. It keeps up
 * to three events at or before AdjustmentDate and up to three after it, adds an Adjustment entry
 * with Id -1 placed at AdjustmentDate itself, and orders them all by ascending time. EventTimeline
 * trims and orders the list in OnParametersSet each time parameters arrive, and BuildRenderTree
 * hands each remaining entry to TimeLineItem. TimeLineItem treats Id -1 as the current-adjustment
 * marker and draws it large on the other side. Every other entry shows its type, device and time,
 * with a button that expands its EventSummary pairs.
 */
using AdminSite.Models;
using Common.Contracts.Events;
using Common.Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace AdminSite.Features.Adjustments.Components
{
    [Authorize]
    public class EventTimeline : ComponentBase
    {
        /// <summary>
        /// OnParametersSet replaces this with a new, trimmed and reordered list rather than editing
        /// it in place. Each time the parent re-renders, the full list it passes is trimmed again.
        /// </summary>
        [Parameter][EditorRequired] public required List<ListEventSummaryResponse> Events { get; set; }

        /// <summary>
        /// Events at or before this time count as earlier and later ones as after, and the marker
        /// entry is stamped with this time.
        /// </summary>
        [Parameter] public DateTime AdjustmentDate { get; set; }

        /// <summary>
        /// This is the card's height in pixels. The scrolling content area below the header is 60
        /// pixels shorter.
        /// </summary>
        [Parameter] public int? Height { get; set; } = 300;

        private ListEventSummaryResponse? _currentAdjustmentEvent = null;
        
        protected override void OnParametersSet()
        {
            // This is the marker entry for the adjustment itself. Id -1 is what TimeLineItem
            // checks to draw it as the current adjustment rather than as a normal event.
            var currentEvent = new ListEventSummaryResponse()
            {
                Id = -1,
                TimeStamp = AdjustmentDate!,
                EventType = EventType.Adjustment
            };

            if (_currentAdjustmentEvent != null)
            {
                Events.Remove(_currentAdjustmentEvent);
                _currentAdjustmentEvent = currentEvent;
            }

            Events = Events.OrderByDescending(x => x.TimeStamp).ToList();
            // Keeps at most three events at or before AdjustmentDate (the latest ones) and at most
            // three after it (the earliest ones), then adds the marker. For example, with events
            // on days 1, 2, 3, 4, 6, 7, 8 and 9 and AdjustmentDate on day 5, the first part gives
            // 4, 3, 2, the second gives 6, 7, 8, and the marker adds 5. Days 1 and 9 drop out.
            Events = Events.Where(e => e.TimeStamp <= AdjustmentDate).OrderByDescending(e => e.TimeStamp).Take(3).Concat(Events.Where(e => e.TimeStamp > AdjustmentDate).OrderBy(e => e.TimeStamp).Take(3)).Concat(new List<ListEventSummaryResponse>() { currentEvent }).ToList();
            // Puts the result in ascending time order, giving 2, 3, 4, 5 (marker), 6, 7, 8 in the
            // example. OrderBy is stable, so an event stamped exactly at AdjustmentDate belongs to
            // the earlier group and stays above the marker that was added after it.
            Events = Events.OrderBy(e => e.TimeStamp).ToList();

            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(0);
            builder.AddComponentParameter(1, "Elevation", 2);
            builder.AddComponentParameter(2, "Style", $"height: {Height}px;");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(4);
                card.AddComponentParameter(5, "Class", "pa-2");
                card.AddAttribute(6, "CardHeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(7);
                    header.AddComponentParameter(8, "Typo", Typo.h6);
                    header.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, "Recent Customer Events")));
                    header.CloseComponent();
                }));
                card.CloseComponent();

                card.OpenComponent<MudCardContent>(11);
                card.AddComponentParameter(12, "Class", "pa-1");
                card.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(14, "div");
                    content.AddAttribute(15, "class", "ma-0");
                    // Leaves 60 pixels of the card for the header. With the default Height of 300
                    // the list area is 240 pixels tall, and it scrolls when the entries overflow
                    // it.
                    content.AddAttribute(16, "style", $"height: {Height - 60}px; overflow: auto;");

                    if (Events == null)
                    {
                        content.OpenComponent<MudProgressCircular>(17);
                        content.AddComponentParameter(18, "Color", Color.Default);
                        content.AddComponentParameter(19, "Indeterminate", true);
                        content.CloseComponent();
                    }
                    else if (Events.Count == 0)
                    {
                        content.OpenComponent<MudText>(20);
                        content.AddAttribute(21, "ChildContent", (RenderFragment)(text => text.AddContent(22, "No events")));
                        content.CloseComponent();
                    }
                    else
                    {
                        content.OpenComponent<MudTimeline>(23);
                        content.AddComponentParameter(24, "TimelineAlign", TimelineAlign.Start);
                        content.AddAttribute(25, "ChildContent", (RenderFragment)(timeline =>
                        {
                            // Entries render in the order OnParametersSet left them, oldest first.
                            foreach (var item in Events)
                            {
                                timeline.OpenComponent<TimeLineItem>(26);
                                timeline.AddComponentParameter(27, "Item", item);
                                timeline.CloseComponent();
                            }
                        }));
                        content.CloseComponent();
                    }

                    content.CloseElement();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();

            // The style element is emitted at root level after the card and is not scoped. While
            // this component is shown, it removes vertical padding from every element with the
            // mud-list-item class on the page, including the EventSummary lists inside
            // TimeLineItem.
            builder.AddMarkupContent(28, "<style>\r\n    .mud-list-item {\r\n    padding-top: 0 !important;\r\n    padding-bottom: 0 !important;\r\n    }\r\n</style>");
        }
    }

    /// <summary>
    /// Draws one timeline entry. Its only state is whether its summary list is expanded.
    /// </summary>
    [Authorize]
    public class TimeLineItem : ComponentBase
    {
        [Parameter][EditorRequired] public required ListEventSummaryResponse Item { get; set; }

        /// <summary>
        /// Starts collapsed and is kept per entry. The arrow button flips it, and because that
        /// handler is created with this component as receiver, the entry re-renders to open or
        /// close its collapse.
        /// </summary>
        private bool _expanded { get; set; } = false;

        /// <summary>
        /// Holds presentation values for one event type: the heading text and the colour used for
        /// the dot and the texts.
        /// </summary>
        protected class EventTypeColor
        {
            public string Text { get; set; } = "";
            public Color Colour { get; set; }
            public TimelineAlign Align { get; set; }
        }

        /// <summary>
        /// Any type other than Shipping, Soil or Adjustment is labelled a Clean event. A new object
        /// is built on each call, and a single render calls this several times.
        /// </summary>
        protected EventTypeColor TypeDesc(ListEventSummaryResponse ev) => ev.EventType switch
        {
            EventType.Shipping => new EventTypeColor { Text = "Shipping Event", Colour = Color.Primary, Align = TimelineAlign.Start },
            EventType.Soil => new EventTypeColor { Text = "Soil Event", Colour = Color.Success, Align = TimelineAlign.Start },
            EventType.Adjustment => new EventTypeColor { Text = "Adjustment Event", Colour = Color.Error, Align = TimelineAlign.End },
            _ => new EventTypeColor { Text = "Clean Event", Colour = Color.Info, Align = TimelineAlign.Start },
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Id -1 is the marker EventTimeline adds. It gets a large dot on the end side, the
            // colour TypeDesc gives its type, its time and a fixed heading, but no expand button
            // or summary.
            if (Item.Id == -1)
            {
                builder.OpenComponent<MudTimelineItem>(0);
                builder.AddComponentParameter(1, "TimelineAlign", TimelineAlign.End);
                builder.AddComponentParameter(2, "Color", TypeDesc(Item).Colour);
                builder.AddComponentParameter(3, "Size", Size.Large);
                builder.AddAttribute(4, "ItemOpposite", (RenderFragment)(opposite =>
                {
                    opposite.OpenComponent<MudText>(5);
                    opposite.AddComponentParameter(6, "Color", TypeDesc(Item).Colour);
                    // The timestamp is written through its default string form, so its format
                    // follows the current culture.
                    opposite.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, Item.TimeStamp)));
                    opposite.CloseComponent();
                }));
                builder.AddAttribute(9, "ItemContent", (RenderFragment)(itemContent =>
                {
                    itemContent.OpenComponent<MudText>(10);
                    itemContent.AddComponentParameter(11, "Color", TypeDesc(Item).Colour);
                    itemContent.AddComponentParameter(12, "Typo", Typo.h6);
                    itemContent.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, "Current Adjustment")));
                    itemContent.CloseComponent();
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudTimelineItem>(15);
            builder.AddComponentParameter(16, "Color", TypeDesc(Item).Colour);
            builder.AddComponentParameter(17, "TimelineAlign", TimelineAlign.Start);
            builder.AddComponentParameter(18, "Size", Size.Small);
            builder.AddAttribute(19, "ItemOpposite", (RenderFragment)(opposite =>
            {
                opposite.OpenComponent<MudText>(20);
                opposite.AddComponentParameter(21, "Color", TypeDesc(Item).Colour);
                opposite.AddAttribute(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, Item.TimeStamp)));
                opposite.CloseComponent();
            }));
            builder.AddAttribute(24, "ItemContent", (RenderFragment)(itemContent =>
            {
                itemContent.OpenComponent<MudText>(25);
                itemContent.AddComponentParameter(26, "Class", "ml-3");
                itemContent.AddComponentParameter(27, "GutterBottom", true);
                itemContent.AddComponentParameter(28, "Color", TypeDesc(Item).Colour);
                itemContent.AddComponentParameter(29, "Typo", Typo.h6);
                itemContent.AddAttribute(30, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(31, TypeDesc(Item).Text);
                    text.AddContent(32, " - ");
                    // The heading reads the type, a dash and the device name, followed by the
                    // arrow button that shows whether the summary is open.
                    text.AddContent(33, Item.DeviceName);
                    text.OpenComponent<MudIconButton>(34);
                    text.AddComponentParameter(35, "Icon", _expanded ? Icons.Material.Filled.ArrowDropUp : Icons.Material.Filled.ArrowDropDown);
                    text.AddComponentParameter(36, "Size", Size.Small);
                    text.AddComponentParameter(37, "Color", Color.Dark);
                    text.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _expanded = !_expanded; }));
                    text.CloseComponent();
                }));
                itemContent.CloseComponent();

                itemContent.OpenComponent<MudCollapse>(39);
                itemContent.AddComponentParameter(40, "Expanded", _expanded);
                itemContent.AddAttribute(41, "ChildContent", (RenderFragment)(collapse =>
                {
                    collapse.OpenComponent<MudList<string>>(42);
                    collapse.AddComponentParameter(43, "ReadOnly", true);
                    collapse.AddAttribute(44, "ChildContent", (RenderFragment)(list =>
                    {
                        // With no EventSummary the collapse opens onto an empty list.
                        if (Item.EventSummary != null)
                        {
                            foreach (var stat in Item.EventSummary)
                            {
                                list.OpenComponent<MudListItem<string>>(45);
                                list.AddComponentParameter(46, "Class", "p-0");
                                list.AddAttribute(47, "ChildContent", (RenderFragment)(listItem =>
                                {
                                    listItem.OpenComponent<MudText>(48);
                                    listItem.AddComponentParameter(49, "Typo", Typo.body2);
                                    listItem.AddAttribute(50, "ChildContent", (RenderFragment)(text =>
                                    {
                                        // Each summary pair is shown as its key, a dash and its
                                        // value.
                                        text.AddContent(51, stat.Key);
                                        text.AddContent(52, " - ");
                                        text.AddContent(53, stat.Value);
                                    }));
                                    listItem.CloseComponent();
                                }));
                                list.CloseComponent();
                            }
                        }
                    }));
                    collapse.CloseComponent();
                }));
                itemContent.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
