/*
 * Offers an autocomplete for choosing a customer. As the user types, LookupCustomer asks the API
 * for enabled customers matching the text, limited to RegionId when it is positive, and shows each
 * result by its company name. A pick is stored in Customer and reported to the parent through
 * CustomerChanged. Clearing the text resets the choice to null and reports that too.
 */
using AdminSite.Models;
using Microsoft.AspNetCore.Authorization;
using Common.Core.Models;
using Common.Contracts.Customers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace AdminSite.Components
{
    [Authorize]
    public class CustomerSelectionComponent : LinenHubComponentBase
    {
        [Parameter] public ListCustomersResponse? Customer { get; set; }
        [Parameter] public int RegionId { get; set; }
        [Parameter] public EventCallback<ListCustomersResponse?> CustomerChanged { get; set; }

        private void OnCustomerChanged(ListCustomersResponse? value)
        {
            // Customer is set here as well as reported, so this component's next render passes the
            // new choice back to the autocomplete. A later render of the parent replaces it with
            // whatever the parent binds.
            Customer = value;
            CustomerChanged.InvokeAsync(Customer);
        }

        private async Task<IEnumerable<ListCustomersResponse>?> LookupCustomer(string? value, CancellationToken cancellationToken)
        {
            var customers = await ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.Customers.List(new ListCustomersRequest
            {
                // 0 or below (-1 is the all-regions choice) leaves the region out.
                RegionId = RegionId > 0 ? RegionId : null,
                SearchString = value,
                Enabled = true
            }));
            // A null response becomes a null result rather than an exception.
            return customers?.Data;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudAutocomplete<ListCustomersResponse>>(0);
            builder.AddComponentParameter(1, "Label", "Select Customer");
            builder.AddComponentParameter(2, "Value", Customer);
            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<ListCustomersResponse>(this, OnCustomerChanged));
            builder.AddComponentParameter(4, "ResetValueOnEmptyText", true);
            builder.AddComponentParameter(5, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<ListCustomersResponse>>>(LookupCustomer!));
            // A null customer shows as empty text instead of failing on Company.
            builder.AddComponentParameter(6, "ToStringFunc", new Func<ListCustomersResponse, string>(e => e?.Company ?? ""));
            builder.AddComponentParameter(7, "Variant", Variant.Outlined);
            builder.AddComponentParameter(8, "AdornmentIcon", Icons.Material.Filled.Search);
            builder.AddComponentParameter(9, "AdornmentColor", Color.Primary);
            builder.CloseComponent();
        }
    }
}
