/*
 * Blazor component written in code that draws one MudAlert per keypad. A keypad that is connected
 * and ready gets an outlined info alert; any other keypad gets a filled error alert, each with a
 * numbered message. Severity, Variant and Message all read the same list entry through IsReady.
 * They therefore need a non-null list and an index inside it, which BuildRenderTree ensures by
 * checking for null first and looping only over valid indexes.
 */
using MudBlazor;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;

namespace AdminSite.Features.Devices.Components.Detail.Status
{
    /// <summary>
    /// Renders one alert per keypad, in list order. A null list shows a single red alert, as the
    /// sibling status components show red for a missing list.
    /// </summary>
    [Authorize]
    public class KeypadStatus : ComponentBase
    {
        [Parameter]
        public List<Common.Core.Models.KeypadStatus>? KeypadStatuses { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            if (KeypadStatuses == null)
            {
                // The null-list alert has no ChildContent, so it shows no text.
                builder.OpenComponent<MudAlert>(0);
                builder.AddComponentParameter(1, "Severity", MudBlazor.Severity.Error);
                builder.AddComponentParameter(2, "Variant", MudBlazor.Variant.Filled);
                builder.AddComponentParameter(3, "Dense", true);
                builder.AddComponentParameter(4, "Class", "my-2");
                builder.CloseComponent();
                return;
            }

            for (var i = 0; i < KeypadStatuses.Count; i++)
            {
                // Copies the loop variable so each ChildContent lambda captures its own index. All
                // the lambdas share the single i, which would hold the final count by the time
                // they run.
                var index = i;
                // Sequence numbers 5 to 11 are fixed source positions and repeat on every loop
                // pass, as the render tree diff expects. SetKey with the index lets the diff match
                // each alert to the same keypad across renders.
                builder.OpenComponent<MudAlert>(5);
                builder.SetKey(index);
                builder.AddComponentParameter(6, "Severity", Severity(index));
                builder.AddComponentParameter(7, "Variant", Variant(index));
                builder.AddComponentParameter(8, "Dense", true);
                builder.AddComponentParameter(9, "Class", "my-2");
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(11, Message(index))));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// A keypad is ready only if it is both Connected and IsStatusReady. The null-forgiving
        /// operator relies on BuildRenderTree returning early when the list is null.
        /// </summary>
        private bool IsReady(int index) => KeypadStatuses![index].Connected && KeypadStatuses[index].IsStatusReady;

        protected Severity Severity(int index) => IsReady(index) ? MudBlazor.Severity.Info : MudBlazor.Severity.Error;

        protected Variant Variant(int index) => IsReady(index) ? MudBlazor.Variant.Outlined : MudBlazor.Variant.Filled;

        /// <summary>
        /// For example "Keypad 1 not ready", or "Keypad 1 " followed by the status time caption.
        /// </summary>
        protected string Message(int index)
        {
            // Numbering is one-based: index 0 shows as Keypad 1.
            var result = $"Keypad {index + 1}";
            return IsReady(index) ? $"{result} {KeypadStatuses![index].StatusTimeCaption}" : $"{result} not ready";
        }
    }
}
