/*
 * Renders four dense MudAlerts, one per door or chute, each built from Severity, Variant and
 * Message called with a fixed index from 0 to 3 into DoorStatuses. All three helpers use the same
 * test: an entry that is both Connected and IsStatusReady is live, and anything else is an error.
 * When the list is null, every alert is filled red with empty text. Otherwise the list must hold
 * at least four entries, because each index is read directly and a shorter list throws
 * ArgumentOutOfRangeException.
 */
using Common.Core.Models;
using MudBlazor;
using System.Collections.Generic;
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;

namespace AdminSite.Features.Devices.Components.Detail.Status
{
    [Authorize]
    public class DoorStatus : ComponentBase
    {
        [Parameter] 
        public List<Common.Core.Models.DoorStatus>? DoorStatuses { get; set; }

        /// <summary>
        /// Sequence numbers 0 to 34 are hard-coded per call site and must stay unique and unchanged
        /// between renders so the renderer can diff frames. Indexes 2 and 3 share the SensorDoor
        /// icon and differ only by label.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Icon", Icons.Material.Outlined.DoorFront);
            builder.AddComponentParameter(2, "Severity", Severity(0));
            builder.AddComponentParameter(3, "Variant", Variant(0));
            builder.AddComponentParameter(4, "Dense", true);
            builder.AddComponentParameter(5, "Class", "my-2");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)((contentBuilder) => {
                contentBuilder.AddContent(7, Message(0));
            }
            ));
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\r\n");
            builder.OpenComponent<MudAlert>(9);
            builder.AddComponentParameter(10, "Icon", Icons.Material.Outlined.DoorBack);
            builder.AddComponentParameter(11, "Severity", Severity(1));
            builder.AddComponentParameter(12, "Variant", Variant(1));
            builder.AddComponentParameter(13, "Dense", true);
            builder.AddComponentParameter(14, "Class", "my-2");
            builder.AddAttribute(15, "ChildContent", (RenderFragment)((contentBuilder) => {
                contentBuilder.AddContent(16, Message(1));
            }
            ));
            builder.CloseComponent();
            builder.AddMarkupContent(17, "\r\n");
            builder.OpenComponent<MudAlert>(18);
            builder.AddComponentParameter(19, "Icon", Icons.Material.Outlined.SensorDoor);
            builder.AddComponentParameter(20, "Severity", Severity(2));
            builder.AddComponentParameter(21, "Variant", Variant(2));
            builder.AddComponentParameter(22, "Dense", true);
            builder.AddComponentParameter(23, "Class", "my-2");
            builder.AddAttribute(24, "ChildContent", (RenderFragment)((contentBuilder) => {
                contentBuilder.AddContent(25, Message(2));
            }
            ));
            builder.CloseComponent();
            builder.AddMarkupContent(26, "\r\n");
            builder.OpenComponent<MudAlert>(27);
            builder.AddComponentParameter(28, "Icon", Icons.Material.Outlined.SensorDoor);
            builder.AddComponentParameter(29, "Severity", Severity(3));
            builder.AddComponentParameter(30, "Variant", Variant(3));
            builder.AddComponentParameter(31, "Dense", true);
            builder.AddComponentParameter(32, "Class", "my-2");
            builder.AddAttribute(33, "ChildContent", (RenderFragment)((contentBuilder) => {
                contentBuilder.AddContent(34, Message(3));
            }
            ));
            builder.CloseComponent();
        }

        /// <summary>
        /// Example: Connected true, IsStatusReady true and OpenState true gives Normal, and the
        /// same with OpenState false gives Info. Connected false gives Error whatever the other
        /// flags are.
        /// </summary>
        protected Severity Severity(int Index)
        {
            if (DoorStatuses == null) return MudBlazor.Severity.Error;

            Severity result;
            if (DoorStatuses[Index].Connected  && DoorStatuses[Index].IsStatusReady)
                result = DoorStatuses[Index].OpenState ? MudBlazor.Severity.Normal : MudBlazor.Severity.Info;
            else
                result = MudBlazor.Severity.Error;

            return result;
        }

        protected string Message(int Index)
        {
            if (DoorStatuses == null) return string.Empty;

            // The labels line up with the indexes BuildRenderTree passes: 0 Front Door, 1 Rear
            // Door, 2 Left Chute, 3 Right Chute. An index of 4 or more throws here, before the
            // list is read.
            string[] Text = {"Front Door", "Rear Door" ,"Left Chute", "Right Chute"};

            string Result = Text[Index];

            if (!DoorStatuses[Index].Connected || !DoorStatuses[Index].IsStatusReady)
                Result += " not ready";
            else
            {
                // Example: a live open door at index 1 yields "Rear Door Open " followed directly
                // by its StatusTimeCaption.
                Result += DoorStatuses[Index].OpenState ? " Open " : " Shut ";
                Result += $"{DoorStatuses[Index].StatusTimeCaption}";
            }

            return Result;
        }

        /// <summary>
        /// Only a live, shut door is outlined, while open, disconnected, not-ready and null-list
        /// cases are all filled. Together with Severity this gives an outlined Info alert for a
        /// shut door and a filled Normal alert for an open one.
        /// </summary>
        protected Variant Variant(int Index)
        {
            if (DoorStatuses == null) return MudBlazor.Variant.Filled;

            if (DoorStatuses[Index].Connected && DoorStatuses[Index].IsStatusReady && !DoorStatuses[Index].OpenState)
                return MudBlazor.Variant.Outlined;
            else
                return MudBlazor.Variant.Filled;

        }


    }
}
