/*
 * Renders a fixed-height card that shows events as a two-level tree. Each event is one node
 * holding the customer name, and each of its products is a child node with the product and its
 * count. A null or empty Events list shows a "No recent events" message instead of a tree. Height
 * sets the card height and, less 60 pixels, the height of the scrolling area below the header.
 */
using Common.Contracts.Dashboard;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace AdminSite.Features.Dashboard.Components
{

    [Authorize]
    public class SimpleEventTree : ComponentBase
    {
        /// <summary>
        /// Defaults to an empty list; null and empty produce the same message, so this component
        /// has no separate loading display.
        /// </summary>
        [Parameter]
        public List<Event> Events { get; set; } = new();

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
                        builder4.AddContent(10, "Recent Customer Events");
                    }));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
                builder2.AddMarkupContent(11, "\r\n    ");
                builder2.OpenComponent<MudCardContent>(12);
                builder2.AddComponentParameter(13, "Class", "pa-1");
                builder2.AddAttribute(14, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.OpenElement(15, "div");
                    builder3.AddAttribute(16, "class", "ma-0");
                    
                    // Same lifted arithmetic as the card style: 300 gives a 240px scroll area, and
                    // a null Height stays null.
                    int? height = Height == null ? null : (Height - 60);
                    builder3.AddAttribute(17, "style", $"height: {height}px; overflow: auto;");

                    // When Events is null the null-conditional makes the first test evaluate null
                    // == 0, which is false rather than an exception, so the second test is the one
                    // that catches null.
                    if (Events?.Count == 0 || Events == null)
                    {
                        builder3.OpenComponent<MudText>(18);
                        builder3.AddAttribute(19, "ChildContent", (RenderFragment)(builder4 =>
                        {
                            builder4.AddContent(20, "No recent events");
                        }));
                        builder3.CloseComponent();
                    }
                    else
                    {
                        // Dense tightens row spacing; the string type argument matches the text
                        // values given to every tree item below.
                        builder3.OpenComponent<MudTreeView<string>>(21);
                        builder3.AddComponentParameter(22, "Dense", true);
                        builder3.AddAttribute(23, "ChildContent", (RenderFragment)(builder4 =>
                        {
                            foreach (Event thisEvent in Events)
                            {
                                builder4.OpenComponent<MudTreeViewItem<string>>(24);
                                // The customer name is the node value, so two events for the same
                                // customer produce two separate nodes with equal values.
                                builder4.AddComponentParameter(25, "Value", thisEvent.CustomerName);
                                builder4.AddAttribute(26, "ChildContent", (RenderFragment)(builder5 =>
                                {
                                    foreach (var product in thisEvent.ProductCounts)
                                    {
                                        builder5.OpenComponent<MudTreeViewItem<string>>(27);
                                        // Each product pair becomes a leaf whose value is the key
                                        // and value joined by the literal separator; for example,
                                        // key A with value 12 gives "A :    12", with the spaces
                                        // kept as written.
                                        builder5.AddComponentParameter(28, "Value", $"{product.Key} :    {product.Value}");
                                        builder5.CloseComponent();
                                    }
                                }));
                                builder4.CloseComponent();
                            }
                        }));
                        builder3.CloseComponent();
                    }
                    builder3.CloseElement();
                }));
                builder2.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
