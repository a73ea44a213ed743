/*
 * A routed page that shows event summaries in a MudBlazor data grid, with paging and sorting done
 * by the server. When the base class reports that a region is ready or has changed,
 * OnRegionReadyOrChangedAsync loads the billing regions for the advanced search panel and sets
 * Ready. The grid's ServerReload waits for Ready, copies the grid's paging and sort state and the
 * current region into the shared Request, then calls the events API. The search panel replaces
 * Request through RequestChanged, which forces a reload. A row can expand into an embedded Detail
 * view or link to the event's own page.
 */
using System.Linq.Expressions;
using AdminSite.Features.Events.Components;
using AdminSite.Models;
using Common.Contracts.BillingRegions;
using Common.Contracts.Events;
using Common.Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace AdminSite.Features.Events
{
	/// <summary>
	/// Displays a list of event summaries in a data grid with advanced search and 
	/// pagination functionality for efficient navigation through large datasets.
	/// </summary>
	[Route("/events")]
	[Authorize, Authorize(Policy = "read:events")]
	public class List : LinenHubComponentBase
	{
		/// <summary>
		/// Kept in a field and written back by RowsPerPageChanged, so a re-render passes the user's
		/// chosen page size back to the grid instead of resetting it.
		/// </summary>
		private int _rowsPerPage = 10;

		/// <summary>
		/// Its token goes to every summaries request.
		/// </summary>
		private readonly CancellationTokenSource _cts = new();

		public PagedResponse<ListEventSummaryResponse>? EventSummaries { get; set; }
		private List<ListBillingRegionResponse> _billingRegions = [];
		/// <summary>
		/// Shared by the search panel and ServerReload. ServerReload overwrites the paging, region
		/// and sort fields on each call, so only the filter fields set by the search panel carry
		/// over. It starts out filtering to enabled events.
		/// </summary>
		public ListEventSummaryRequest Request = new() { Enabled = true };
		/// <summary>
		/// Gates ServerReload, which polls this flag before it builds a request.
		/// </summary>
		public bool Ready { get; set; } = false;

		private readonly List<BreadcrumbItem> _breadCrumbs = [new("Home", "/"), new("Events", null, true)];

		private MudDataGrid<ListEventSummaryResponse>? _dataGrid;

		protected override async Task OnRegionReadyOrChangedAsync(bool firstLoad)
		{
			// On the first load the grid fetches its own data once it exists, so an explicit
			// reload only happens when the region changes. Ready is already true by then, so that
			// reload does not wait.
			if (_dataGrid != null && !firstLoad)
				await _dataGrid.ReloadServerData();
			// Only billing regions under the current region are offered in the search panel.
			var billingRegionRequest = new ListBillingRegionRequest { ParentRegionId = GetCurrentRegionIdOrDefault() };
			var regions = await this.ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.BillingRegions.List(billingRegionRequest));
			// If the call fails or returns no data, the previous region list stays in place.
			if (regions?.Data != null)
			{
				_billingRegions = [.. regions.Data];
			}
			
			// Releases any ServerReload call that is waiting in its polling loop.
			Ready = true;
		}

		private async Task OnRequestChanged(ListEventSummaryRequest value)
		{
			Request = value;
			// The grid reference is null until the first render captures it.
			if (_dataGrid != null)
			{
				await _dataGrid.ReloadServerData();
			}
		}

		private async Task<GridData<ListEventSummaryResponse>> ServerReload(GridState<ListEventSummaryResponse> state)
		{
			try
			{
				// Checks the flag every 100 ms, so a grid load never runs before the region is
				// known.
				while (!Ready)
				{
					await Task.Delay(100);
				}

				Request.PageSize = state.PageSize;
				Request.PageNumber = state.Page + 1; // State is 0-based for page numbers, but the API is 1-based.
				Request.RegionId = GetCurrentRegionIdOrDefault();

				// SortMode.Single means only the first definition matters. With no sort, SortBy is
				// null and SortDescending defaults to true.
				SortDefinition<ListEventSummaryResponse>? sorting = state.SortDefinitions.FirstOrDefault();
				Request.SortBy = sorting?.SortBy;
				Request.SortDescending = sorting?.Descending ?? true;
				// The error-handling wrapper can yield null, which falls through to the empty
				// result below.
				EventSummaries = await this.ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.Events.ListSummaries(Request, _cts.Token));

				if (EventSummaries?.Data != null)
				{
					return new()
					{
						TotalItems = EventSummaries.TotalCount,
						Items = EventSummaries.Data,
					};
				}
			}
			catch
			{ }

			// Both a null API result and any swallowed exception end here, showing an empty grid
			// with a total of zero.
			return new()
			{
				TotalItems = 0,
				Items = [],
			};
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// The sequence numbers are fixed constants, so the diffing of this render tree stays
			// stable between renders.
			builder.OpenComponent<MudBreadcrumbs>(0);
			builder.AddComponentParameter(1, "Class", UiConstants.BreadCrumbStyle);
			builder.AddComponentParameter(2, "Items", _breadCrumbs);
			builder.CloseComponent();

			builder.OpenComponent<EventAdvancedSearch>(4);
			builder.AddComponentParameter(5, "Request", Request);
			builder.AddComponentParameter(6, "RequestChanged", EventCallback.Factory.Create<ListEventSummaryRequest>(this, OnRequestChanged));
			builder.AddComponentParameter(7, "BillingRegions", _billingRegions);
			builder.CloseComponent();

			builder.OpenComponent<MudDataGrid<ListEventSummaryResponse>>(9);
			// The grid calls this delegate for every page, sort or reload request.
			builder.AddComponentParameter(10, "ServerData", new Func<GridState<ListEventSummaryResponse>, Task<GridData<ListEventSummaryResponse>>>(ServerReload));
			builder.AddComponentParameter(11, "FixedHeader", true);
			builder.AddComponentParameter(12, "FixedFooter", true);
			builder.AddComponentParameter(13, "Virtualize", true);
			builder.AddComponentParameter(14, "MultiSelection", false);
			builder.AddComponentParameter(15, "Filterable", false);
			builder.AddComponentParameter(16, "Height", UiConstants.HeightCalc);
			builder.AddComponentParameter(17, "SortMode", SortMode.Single);
			builder.AddComponentParameter(18, "Class", "flex-grow-1");
			builder.AddComponentParameter(19, "Hover", true);
			builder.AddComponentParameter(20, "RowsPerPage", _rowsPerPage);
			builder.AddComponentParameter(21, "RowsPerPageChanged", EventCallback.Factory.Create<int>(this, value => _rowsPerPage = value));
			builder.AddAttribute(22, "ToolBarContent", (RenderFragment)(toolbar =>
			{
				toolbar.OpenComponent<MudText>(23);
				toolbar.AddComponentParameter(24, "Typo", Typo.h6);
				toolbar.AddAttribute(25, "ChildContent", (RenderFragment)(text => text.AddContent(26, "Events")));
				toolbar.CloseComponent();
			}));
			builder.AddAttribute(27, "Columns", (RenderFragment)(columns =>
			{
				// Adds the expand toggle that shows ChildRowContent for a row.
				columns.OpenComponent<HierarchyColumn<ListEventSummaryResponse>>(28);
				columns.CloseComponent();

				columns.OpenComponent<PropertyColumn<ListEventSummaryResponse, DateTime>>(30);
				columns.AddComponentParameter(31, "Property", (Expression<Func<ListEventSummaryResponse, DateTime>>)(x => x.TimeStamp));
				columns.AddComponentParameter(32, "Title", "Time");
				columns.CloseComponent();

				columns.OpenComponent<PropertyColumn<ListEventSummaryResponse, string>>(34);
				columns.AddComponentParameter(35, "Property", (Expression<Func<ListEventSummaryResponse, string>>)(x => x.DeviceName));
				columns.AddComponentParameter(36, "Title", "Device");
				columns.CloseComponent();

				columns.OpenComponent<PropertyColumn<ListEventSummaryResponse, string>>(38);
				columns.AddComponentParameter(39, "Property", (Expression<Func<ListEventSummaryResponse, string>>)(x => x.CustomerName));
				columns.AddComponentParameter(40, "Title", "Customer");
				columns.CloseComponent();

				columns.OpenComponent<PropertyColumn<ListEventSummaryResponse, string>>(42);
				columns.AddComponentParameter(43, "Property", (Expression<Func<ListEventSummaryResponse, string>>)(x => x.RegionName));
				columns.AddComponentParameter(44, "Title", "Region");
				columns.CloseComponent();

				columns.OpenComponent<TemplateColumn<ListEventSummaryResponse>>(46);
				columns.AddComponentParameter(47, "Title", "Event Type");
				columns.AddComponentParameter(48, "CellTemplate", (RenderFragment<CellContext<ListEventSummaryResponse>>)(context => cell =>
				{
					cell.OpenComponent<EventTypeLabel>(49);
					// Each row's event type is rendered by its own label component.
					cell.AddComponentParameter(50, "EventType", context.Item.EventType);
					cell.CloseComponent();
				}));
				columns.CloseComponent();

				columns.OpenComponent<TemplateColumn<ListEventSummaryResponse>>(52);
				columns.AddComponentParameter(53, "CellClass", "d-flex justify-end");
				columns.AddComponentParameter(54, "CellTemplate", (RenderFragment<CellContext<ListEventSummaryResponse>>)(context => cell =>
				{
					cell.OpenComponent<MudStack>(55);
					cell.AddComponentParameter(56, "Row", true);
					cell.AddAttribute(57, "ChildContent", (RenderFragment)(stack =>
					{
						stack.OpenComponent<MudIconButton>(58);
						stack.AddComponentParameter(59, "Variant", Variant.Filled);
						stack.AddComponentParameter(60, "Icon", Icons.Material.Filled.KeyboardArrowRight);
						stack.AddComponentParameter(61, "Size", Size.Medium);
						stack.AddComponentParameter(62, "Color", Color.Primary);
						stack.AddComponentParameter(63, "Class", "ma-2");
						// The relative link resolves to the single-event route for this row's Id.
						stack.AddComponentParameter(64, "Href", $"events/{context.Item.Id}");
						stack.CloseComponent();
					}));
					cell.CloseComponent();
				}));
				columns.CloseComponent();
			}));
			// An expanded row embeds the Detail page for that event, with its breadcrumb and title
			// hidden.
			builder.AddAttribute(65, "ChildRowContent", (RenderFragment<CellContext<ListEventSummaryResponse>>)(context => row =>
			{
				row.OpenComponent<Detail>(66);
				row.AddComponentParameter(67, "ShowBreadcrumbAndTitle", false);
				row.AddComponentParameter(68, "Id", context.Item.Id.ToString());
				row.CloseComponent();
			}));
			builder.AddAttribute(69, "PagerContent", (RenderFragment)(pager =>
			{
				pager.OpenComponent<MudDataGridPager<ListEventSummaryResponse>>(70);
				pager.CloseComponent();
			}));
			// Stores the grid instance so that OnRequestChanged and region changes can call
			// ReloadServerData.
			builder.AddComponentReferenceCapture(71, value => _dataGrid = (MudDataGrid<ListEventSummaryResponse>)value);
			builder.CloseComponent();
		}
	}
}
