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

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (KeypadStatuses == null)
            {
                __builder.OpenComponent<MudAlert>(0);
                __builder.AddComponentParameter(1, "Severity", MudBlazor.Severity.Error);
                __builder.AddComponentParameter(2, "Variant", MudBlazor.Variant.Filled);
                __builder.AddComponentParameter(3, "Dense", true);
                __builder.AddComponentParameter(4, "Class", "my-2");
                __builder.CloseComponent();
                return;
            }

            for (var i = 0; i < KeypadStatuses.Count; i++)
            {
                var index = i;
                __builder.OpenComponent<MudAlert>(5);
                __builder.SetKey(index);
                __builder.AddComponentParameter(6, "Severity", Severity(index));
                __builder.AddComponentParameter(7, "Variant", Variant(index));
                __builder.AddComponentParameter(8, "Dense", true);
                __builder.AddComponentParameter(9, "Class", "my-2");
                __builder.AddAttribute(10, "ChildContent", (RenderFragment)(__builder2 => __builder2.AddContent(11, Message(index))));
                __builder.CloseComponent();
            }
        }

        private bool IsReady(int index) => KeypadStatuses![index].Connected && KeypadStatuses[index].IsStatusReady;

        protected Severity Severity(int index) => IsReady(index) ? MudBlazor.Severity.Info : MudBlazor.Severity.Error;

        protected Variant Variant(int index) => IsReady(index) ? MudBlazor.Variant.Outlined : MudBlazor.Variant.Filled;

        /// <summary>
        /// For example "Keypad 1 not ready", or "Keypad 1 " followed by the status time caption.
        /// </summary>
        protected string Message(int index)
        {
            var result = $"Keypad {index + 1}";
            return IsReady(index) ? $"{result} {KeypadStatuses![index].StatusTimeCaption}" : $"{result} not ready";
        }
    }
}
