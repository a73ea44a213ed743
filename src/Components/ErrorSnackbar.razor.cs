/*
 * Renders a problem-details error as HTML: a heading with the title, a list pairing each error's
 * name with its reason, and a paragraph with the trace id, or nothing at all while Error is null.
 */
using AdminSite.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AdminSite.Components
{
    /// <summary>
    /// Common Error Snackbar Notification used in AddDevice and EditDevice
    /// </summary>
    [Authorize]
    public class ErrorSnackbar : ComponentBase
    { 
        [Parameter]
        public LinenHubProblemDetails Error { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null Error renders no markup, so the component can stay on the page and show
            // something only once a failure is assigned.
            if (Error != null)
            {
                builder.OpenElement(0, "div");
                builder.OpenElement(1, "h3");
                builder.AddContent(2, Error.Title);
                builder.CloseElement();
                builder.OpenElement(3, "ul");
                // Each iteration reuses sequence numbers 4 to 9 because they mark source
                // positions, not items.
                foreach (var e in Error.Errors)
                {
                    builder.OpenElement(4, "li");
                    builder.OpenElement(5, "strong");
                    builder.AddContent(6, e.Name);
                    builder.AddContent(7, " :");
                    builder.CloseElement();
                    builder.AddContent(8, " ");
                    builder.AddContent(9, e.Reason);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(10, "p");
                builder.AddContent(11, "TraceId: ");
                builder.AddContent(12, Error.TraceId);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
