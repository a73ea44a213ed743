/*
 * Renders three dense MudAlerts with the Wifi icon, one per reader, calling Severity, Variant and
 * Message with the fixed indexes 0 to 2 into ReaderStatuses. Readiness comes from IsStatusReady
 * and health from RespCode, which Severity and Variant check against the same 2xx range. A null
 * list renders three filled error alerts with no text. Otherwise the list needs at least three
 * entries.
 */
using Common.Core.Models;
using MudBlazor;
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;

namespace AdminSite.Features.Devices.Components.Detail.Status
{
    [Authorize]
    public class ReaderStatus : ComponentBase
    {
        [Parameter]
        public List<Common.Core.Models.ReaderStatus>? ReaderStatuses { get; set; }

        /// <summary>
        /// Sequence numbers 0 to 25 are fixed per call site and must stay unique so the renderer
        /// can match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Icon", Icons.Material.Outlined.Wifi);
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
            builder.AddComponentParameter(10, "Icon", Icons.Material.Outlined.Wifi);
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
            builder.AddComponentParameter(19, "Icon", Icons.Material.Outlined.Wifi);
            builder.AddComponentParameter(20, "Severity", Severity(2));
            builder.AddComponentParameter(21, "Variant", Variant(2));
            builder.AddComponentParameter(22, "Dense", true);
            builder.AddComponentParameter(23, "Class", "my-2");
            builder.AddAttribute(24, "ChildContent", (RenderFragment)((contentBuilder) => {
                contentBuilder.AddContent(25, Message(2));
            }
            ));
            builder.CloseComponent();
        }

        protected Severity Severity(int Index)
        {
            if (ReaderStatuses == null) return MudBlazor.Severity.Error;

            if (!ReaderStatuses[Index].IsStatusReady) return MudBlazor.Severity.Error;

            // A RespCode in the range 200 to 299 counts as healthy: 204 gives Info, while 199 or
            // 404 gives Warning.
            if (200 <= ReaderStatuses[Index].RespCode && ReaderStatuses[Index].RespCode < 300)                
                return MudBlazor.Severity.Info;
            else
                return MudBlazor.Severity.Warning;
        }

        /// <summary>
        /// Unlike the other two helpers, this one is private, so only this component's own code can
        /// call it.
        /// </summary>
        private string Message(int Index)
        {
            if (ReaderStatuses == null) return string.Empty;

            // The labels follow BuildRenderTree's index order: 0 Foyer, 1 Clean, 2 Soil. An index
            // of 3 or more throws here.
            string[] Text = { "Foyer", "Clean" ,"Soil"};

            string Result = Text[Index];

            if (!ReaderStatuses[Index].IsStatusReady)
                Result += " not ready";
            else
            {
                // Example: a ready reader at index 0 with RespCode 200 reads "Foyer Code 200 ",
                // then the Impinj status, a space and the caption.
                Result += $" Code {ReaderStatuses[Index].RespCode} {ReaderStatuses[Index].Impinj.Status} ";
                Result += $"{ReaderStatuses[Index].StatusTimeCaption}";
            }

            return Result;
        }

        /// <summary>
        /// Mirrors Severity's branches: a not-ready entry or a non-2xx code is filled, so only an
        /// Info alert ends up outlined.
        /// </summary>
        protected Variant Variant(int Index)
        {
            if (ReaderStatuses == null) return MudBlazor.Variant.Filled;

            if (!ReaderStatuses[Index].IsStatusReady) return MudBlazor.Variant.Filled;

            if (200 <= ReaderStatuses[Index].RespCode && ReaderStatuses[Index].RespCode < 300)
                return MudBlazor.Variant.Outlined;
            else
                return MudBlazor.Variant.Filled;
        }


      
    }
}
