/*
 * Renders a dense MudBlazor alert that summarises a portal's general status, read from the
 * PortalDetails parameter. Severity, Variant and Message each read the same derived status.
 * BuildRenderTree calls them on every render, so the alert follows parameter changes without
 * keeping its own state. When IncludeName is set, the text starts with the status name and is
 * wrapped in a link to the portal's device page.
 */
using Common.Contracts.Dashboard;
using Common.Core.Models;
using Common.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace AdminSite.Features.Devices.Components
{
    [Authorize]
    public class DeviceStatusAlert : ComponentBase
    {
        [Parameter]
        public PortalDetails? PortalDetails { get; set; }
        /// <summary>
        /// Controls both the name prefix in Message and whether BuildRenderTree wraps the text in a
        /// link.
        /// </summary>
        [Parameter]
        public bool IncludeName { get; set; }

        private GeneralStatus? _status
        { get
            {
                // Yields null when PortalDetails, its Status or the GeneralStatus itself is null.
                return PortalDetails?.Status?.GeneralStatus;
            }
        }
        private string _url
        {
            get
            {
                return $"/devices/{PortalDetails?.PortalId}";
            }
        }

        protected Severity Severity()
        {
            Severity result = MudBlazor.Severity.Normal;

            // IsOkay runs before the null check, so a null status is passed to it, and its result
            // alone decides whether Error comes back.
            if(!_status.IsOkay())
            {
                result = MudBlazor.Severity.Error;
                return result;
            }

            if (_status is null) return result;


            // Any code outside 0 to 2 falls back to Normal.
            result = _status.PortalStateCode switch
            {
                0 => MudBlazor.Severity.Error,
                1 => MudBlazor.Severity.Info,
                2 => MudBlazor.Severity.Success,
                _ => MudBlazor.Severity.Normal,
            };

            return result;
        }
        protected string Message()
        {
            string result = string.Empty;
            if (_status is null) return result;

            if(IncludeName)
            {
                result = $"{_status!.Name} ";
            }
            // With IncludeName set and a status named Gate-A in state Running, the okay branch
            // appends to the prefix and gives "Gate-A : Running as at " plus the time caption.
            // Without IncludeName there is no prefix, and the whole string is assigned.
            if (!_status.IsOkay())
            {
                result += $"Last known status {_status!.PortalState} at {_status.StatusDateCaption}";
            }
            else
            {
                if(IncludeName)
                {
                    result += $": {_status!.PortalState} as at {_status.StatusTimeCaption}";
                } 
                else
                {
                    result = $"Portal is {_status!.PortalState} as at {_status.StatusTimeCaption}";
                }
            }
            return result;
        }
        protected Variant Variant()
        {
            Variant result;
            // Statuses that are not okay render Filled, and okay ones render Outlined.
            if (!_status.IsOkay())
            {
                result = MudBlazor.Variant.Filled;
            }
            else
            {
                result = MudBlazor.Variant.Outlined;
            }

            return result;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so Blazor's diffing can match frames between
            // renders, and the child fragment carries on the numbering from 7.
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Icon", Icons.Material.Outlined.Warehouse);
            builder.AddComponentParameter(2, "Severity", Severity());
            builder.AddComponentParameter(3, "Variant", Variant());
            builder.AddComponentParameter(4, "Dense", true);
            builder.AddComponentParameter(5, "Class", "my-2 mr-2");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                // _url always contains "/devices/", so only IncludeName decides whether the
                // message becomes a link.
                if (!string.IsNullOrEmpty(_url) && IncludeName)
                {
                    contentBuilder.OpenElement(7, "a");
                    contentBuilder.AddAttribute(8, "href", _url);
                    contentBuilder.AddContent(9, Message());
                    contentBuilder.CloseElement();
                    return;
                }
                contentBuilder.AddContent(10, Message());
            }));
            builder.CloseComponent();
        }

    }
}
