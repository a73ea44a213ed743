/*
 * Shows a card with the stock a customer has on site, loaded through the LinenHub client for the
 * customer whose numeric Id arrives as a string. OnParametersSetAsync loads stock with no date.
 * Picking a date in the header reloads stock for that date and keeps it in _stockDate for the
 * email. The Send Email button mails the stock report for _stockDate and is enabled only between a
 * date change and the next send or parameter update. RenderStock shows skeleton bars while no
 * stock response is held, a table when products exist, and an info alert otherwise.
 */
using AdminSite.Models;
using Common.Contracts.Customers;
using Common.Contracts.Email.CustomerStock;
using Common.Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace AdminSite.Features.Customers.Components
{
    [Authorize]
    public class CustomerStockLevelComponent : LinenHubComponentBase
    {
        private const string EmailIcon = Icons.Material.Outlined.Email;

        readonly string _stockEmailCaption = "Send Stock Email";
        /// <summary>
        /// Null until the first load returns, and RenderStock treats null as the loading state. It
        /// is not cleared before a reload, so the previous result stays on screen while a new date
        /// loads.
        /// </summary>
        private GetCustomerStockResponse _customerStock;
        /// <summary>
        /// Becomes true after every parameter update and after each send, and false only after a
        /// date change.
        /// </summary>
        private bool _sendDisabled = false;
        /// <summary>
        /// Null until a date is picked. SendReport reads it as the email date.
        /// </summary>
        private DateTime? _stockDate;

        [Parameter] public string? Id { get; set; }
        [Parameter] public GetCustomerResponse Customer { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            // Disables sending before the load, so after a parameter update a date must be picked
            // again before emailing.
            _sendDisabled = true;
            await GetStock();
            StateHasChanged();
        }

        private async Task OnDateChanged(DateTime? newDate)
        {
            _sendDisabled = false;
            // A cleared picker (null) stores the current time for the email, while the stock query
            // below still receives null, as on the initial load.
            _stockDate = newDate ?? DateTime.Now;
            await GetStock(newDate);
            StateHasChanged();
        }

        private async Task GetStock(DateTime? date = null)
        {
            // Without an Id nothing is loaded and _customerStock keeps its value; if that value is
            // null, the skeletons stay.
            if (Id == null) return;

            // int.Parse runs while the request is built, so an Id that is not a whole number
            // throws here, before any API call. When no date is given, DateEffective is sent as
            // null.
            _customerStock = await ExecuteTaskWithApiErrorHandlingAsync(
                    LinenHubClient.Customers.GetStock(new()
                    {
                        Id = int.Parse(Id),
                        DateEffective = date
                    }));
        }

        private async Task SendReport()
        {
            if (Id == null) return;

            // Set before the await, so the button renders disabled while the email is sent.
            // Nothing in this method re-enables it, so another date must be picked to send again.
            _sendDisabled = true;

            // DateEffective is the picked day at midnight in the sortable "s" format,
            // yyyy-MM-ddTHH:mm:ss, so its time part is always 00:00:00. It is null if no date has
            // been picked.
            await ExecuteTaskWithApiErrorHandlingAsync(
                LinenHubClient.Email.SendCustomerStockEmail(new GetCustomerStockEmailRequest()
                {
                    CustomerId = int.Parse(Id),
                    DateEffective = _stockDate?.Date.ToString("s")
                }));
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(0);
            builder.AddAttribute(1, "Style", "height: 100%");
            builder.AddAttribute(2, "Elevation", 2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<MudCardHeader>(0);
                cardBuilder.AddAttribute(1, "CardHeaderContent", (RenderFragment)RenderHeaderContent);
                cardBuilder.AddAttribute(2, "CardHeaderActions", (RenderFragment)RenderHeaderActions);
                cardBuilder.CloseComponent();

                cardBuilder.OpenComponent<MudCardContent>(3);
                cardBuilder.AddAttribute(4, "Class", "px-3 pb-4 pt-1");
                cardBuilder.AddAttribute(5, "ChildContent", (RenderFragment)RenderStock);
                cardBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderHeaderContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.h6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, "Stock On Site")));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(3);
            builder.AddAttribute(4, "xs", 3);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                // The picker has no bound Date, only a DateChanged callback, so OnDateChanged is
                // where the chosen date enters the component state.
                itemBuilder.OpenComponent<MudDatePicker>(0);
                itemBuilder.AddAttribute(1, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, OnDateChanged));
                itemBuilder.AddAttribute(2, "Editable", true);
                itemBuilder.AddAttribute(3, "Label", "Date");
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderHeaderActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTooltip>(0);
            builder.AddAttribute(1, "Text", _stockEmailCaption);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(tooltipBuilder =>
            {
                tooltipBuilder.OpenComponent<MudButton>(0);
                // Reflects _sendDisabled as of the last render; OnDateChanged and SendReport are
                // the methods that change it.
                tooltipBuilder.AddAttribute(1, "Disabled", _sendDisabled);
                tooltipBuilder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SendReport));
                tooltipBuilder.AddAttribute(3, "StartIcon", EmailIcon);
                tooltipBuilder.AddAttribute(4, "Color", Color.Info);
                tooltipBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, "Send Email")));
                tooltipBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderStock(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ma-0");

            if (_customerStock != null)
            {
                // Both a null Products list and an empty one show the No stock alert instead of an
                // empty table.
                if (_customerStock.Products != null && _customerStock.Products.Count() != 0)
                {
                    builder.OpenComponent<MudTable<ProductQuantity>>(2);
                    builder.AddAttribute(3, "Class", "");
                    builder.AddAttribute(4, "Items", _customerStock.Products);
                    // Pages hold 15 rows, and the pager below hides the rows-per-page selector, so
                    // the page size stays fixed.
                    builder.AddAttribute(5, "RowsPerPage", 15);
                    builder.AddAttribute(6, "Dense", true);
                    builder.AddAttribute(7, "Elevation", 0);
                    builder.AddAttribute(8, "HeaderContent", (RenderFragment)RenderTableHeader);
                    builder.AddAttribute(9, "RowTemplate", (RenderFragment<ProductQuantity>)(product => rowBuilder => RenderTableRow(rowBuilder, product)));
                    builder.AddAttribute(10, "PagerContent", (RenderFragment)(pagerBuilder =>
                    {
                        pagerBuilder.OpenComponent<MudTablePager>(0);
                        pagerBuilder.AddAttribute(1, "HideRowsPerPage", true);
                        pagerBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<MudAlert>(11);
                    builder.AddAttribute(12, "Severity", Severity.Info);
                    builder.AddAttribute(13, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, "No stock on site")));
                    builder.CloseComponent();
                }
            }
            else
            {
                // Four placeholder bars stand in for the table while _customerStock is null.
                for (int i = 0; i < 4; i++)
                {
                    builder.OpenComponent<MudSkeleton>(14);
                    builder.AddAttribute(15, "SkeletonType", SkeletonType.Rectangle);
                    builder.AddAttribute(16, "Class", "my-2 mr-2");
                    builder.AddAttribute(17, "Height", "30px");
                    builder.CloseComponent();
                }
            }

            builder.CloseElement();
        }

        private void RenderTableHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, "Description")));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, "Code")));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(4);
            builder.AddAttribute(5, "Style", "text-align:center");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, "Qty on Hand")));
            builder.CloseComponent();
        }

        private void RenderTableRow(RenderTreeBuilder builder, ProductQuantity product)
        {
            builder.OpenComponent<MudTd>(0);
            // DataLabel names each cell when MudTable stacks rows on narrow screens.
            builder.AddAttribute(1, "DataLabel", "Description");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, product.ProductDescription)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(3);
            builder.AddAttribute(4, "DataLabel", "Code");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, product.ProductSku)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(6);
            builder.AddAttribute(7, "DataLabel", "Count");
            builder.AddAttribute(8, "Style", "text-align:center;");
            // The quantity cell is centred to line up with the centred Qty on Hand header.
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, product.Quantity)));
            builder.CloseComponent();
        }
    }
}
