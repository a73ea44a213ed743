/*
 * Renders the products page as a server-paged MudBlazor data grid, with breadcrumbs, a search
 * toolbar and an Add Product button. The grid pulls each page through ServerReload. That method
 * turns the grid's paging and sort state, plus the current search text, into a ListProductRequest
 * and calls the API with the current cancellation token. Search runs on Enter or on a click of the
 * search icon: it cancels the pending query, swaps in a fresh token source and reloads the grid.
 * Reloads need the grid reference captured during rendering, so none happen before the first
 * render.
 */
using System.Linq.Expressions;
using AdminSite.Features.Products.Components;
using AdminSite.Models;
using Common.Contracts.Products;
using Common.Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ApiException = Refit.ApiException;

namespace AdminSite.Features.Products;

/// <summary>
/// Both attributes apply, so the user must be authenticated and also satisfy the read:products
/// policy.
/// </summary>
[Authorize]
[Authorize(Policy = "read:products")]
[Route("/products")]
public class List : LinenHubComponentBase
{
	private const string SearchIcon = Icons.Material.Filled.Search;
	private const string AddIcon = Icons.Material.Filled.Add;
	private const string OpenIcon = Icons.Material.Filled.KeyboardArrowRight;

	/// <summary>
	/// Passed back into the grid on every render and updated through RowsPerPageChanged, so a
	/// chosen page size survives re-renders.
	/// </summary>
	private int _rowsPerPage = 10;
	private string _searchString = "";
	/// <summary>
	/// Replaced on every search. ServerReload reads the token when it runs, so a query started
	/// earlier keeps the token that Search cancels.
	/// </summary>
	private CancellationTokenSource _cts = new();
	private readonly List<BreadcrumbItem> _breadCrumbs = [new("Home", "/"), new("Products", null, true)];
	/// <summary>
	/// Set by the reference capture in BuildRenderTree. It stays null while Ready is false.
	/// </summary>
	private MudDataGrid<ListProductResponse>? _dataGrid;

	protected override async Task OnRegionReadyOrChangedAsync(bool firstLoad)
	{
		// On first load no explicit reload is made here; later region changes refetch the current
		// page.
		if (_dataGrid is not null && !firstLoad)
		{
			await _dataGrid.ReloadServerData();
		}
	}

	private async Task Search()
	{
		// Cancelling first makes any pending list call end in the OperationCanceledException
		// catch. That call then returns an empty result instead of its data.
		await _cts.CancelAsync();
		_cts = new CancellationTokenSource();
		if (_dataGrid is not null)
			await _dataGrid.ReloadServerData();
	}

	private void InvokeAddDialog()
	{
		var parameters = new DialogParameters();
		var options = new DialogOptions
		{
			CloseButton = true,
			MaxWidth = MaxWidth.Medium,
			FullWidth = true,
			BackdropClick = false,
			BackgroundClass = "blur-background"
		};
		// The dialog's result is not awaited or used here.
		DialogService.Show<AddProductDialog>("Add Product", parameters, options);
	}

	private async Task KeyDownHandler(KeyboardEventArgs args)
	{
		// Other keys only change _searchString through ValueChanged; only Enter starts a query.
		if (args.Key.Equals("Enter"))
		{
			await Search();
		}
	}

	private async Task<GridData<ListProductResponse>> ServerReload(GridState<ListProductResponse> state)
	{
		try
		{
			// The grid counts pages from zero and the request from one, so grid page 0 with
			// PageSize 10 becomes PageNumber 1. Only the first sort definition is used. With no
			// sort, SortBy is null and SortDescending is false.
			var query = new ListProductRequest()
			{
				PageSize = state.PageSize,
				PageNumber = state.Page + 1,
				SearchString = _searchString,
				SortBy = state.SortDefinitions.FirstOrDefault()?.SortBy,
				SortDescending = state.SortDefinitions.FirstOrDefault()?.Descending ?? false
			};
			// The token is read at call time, so a later Search cancels this specific request.
			var results = await LinenHubClient.Products.List(query, _cts.Token);
			if (results.Data is not null)
			{
				return new GridData<ListProductResponse>()
				{
					TotalItems = results.TotalCount,
					Items = results.Data
				};
			}
		}
		catch (ApiException ex)
		{
			ShowErrors(ex);
		}
		catch (OperationCanceledException)
		{
		}

		// Reached when the call fails, is cancelled by a newer search or returns null Data. The grid
		// then shows zero rows; a failure shows its errors.
		return new GridData<ListProductResponse>() { TotalItems = 0, Items = new List<ListProductResponse>() };
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Until the base reports Ready nothing renders, so no grid exists and _dataGrid remains
		// null.
		if (!Ready)
			return;

		builder.OpenComponent<MudBreadcrumbs>(0);
		builder.AddAttribute(1, "Class", UiConstants.BreadCrumbStyle);
		builder.AddAttribute(2, "Items", _breadCrumbs);
		builder.CloseComponent();

		builder.OpenComponent<MudDataGrid<ListProductResponse>>(3);
		// The grid calls ServerReload whenever it needs data, such as a page change, a sort change
		// or ReloadServerData.
		builder.AddAttribute(4, "ServerData", new Func<GridState<ListProductResponse>, Task<GridData<ListProductResponse>>>(ServerReload));
		builder.AddAttribute(5, "FixedHeader", true);
		builder.AddAttribute(6, "FixedFooter", true);
		builder.AddAttribute(7, "Virtualize", true);
		builder.AddAttribute(8, "Height", UiConstants.HeightCalc);
		builder.AddAttribute(9, "MultiSelection", true);
		builder.AddAttribute(10, "Hover", true);
		builder.AddAttribute(11, "RowsPerPage", _rowsPerPage);
		// Storing the value matters because the RowsPerPage attribute above re-reads _rowsPerPage
		// on each render. Without this, the grid would be reset to the old size.
		builder.AddAttribute(12, "RowsPerPageChanged", EventCallback.Factory.Create<int>(this, value => { _rowsPerPage = value; }));
		builder.AddAttribute(13, "ToolBarContent", (RenderFragment)BuildToolBar);
		builder.AddAttribute(14, "Columns", (RenderFragment)BuildColumns);
		builder.AddAttribute(15, "PagerContent", (RenderFragment)(pager =>
		{
			pager.OpenComponent<MudDataGridPager<ListProductResponse>>(0);
			pager.CloseComponent();
		}));
		// This capture is how Search and OnRegionReadyOrChangedAsync reach the grid to trigger
		// reloads.
		builder.AddComponentReferenceCapture(16, value => _dataGrid = (MudDataGrid<ListProductResponse>)value);
		builder.CloseComponent();
	}

	private void BuildToolBar(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudText>(0);
		builder.AddAttribute(1, "Typo", Typo.h6);
		builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Products")));
		builder.CloseComponent();

		builder.OpenComponent<MudSpacer>(3);
		builder.CloseComponent();

		builder.OpenComponent<MudTextField<string>>(4);
		builder.AddAttribute(5, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyDownHandler));
		builder.AddAttribute(6, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, Search));
		builder.AddAttribute(7, "Placeholder", "Search");
		builder.AddAttribute(8, "Adornment", Adornment.Start);
		// Immediate updates the value on each keystroke, so _searchString is already current when
		// Enter is pressed.
		builder.AddAttribute(9, "Immediate", true);
		builder.AddAttribute(10, "AdornmentIcon", SearchIcon);
		builder.AddAttribute(11, "IconSize", Size.Medium);
		builder.AddAttribute(12, "Class", "mt-0");
		builder.AddAttribute(13, "Value", _searchString);
		builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _searchString = value; }));
		builder.CloseComponent();

		builder.OpenComponent<MudSpacer>(15);
		builder.CloseComponent();

		builder.OpenComponent<AuthorizeView>(16);
		builder.AddAttribute(17, "Policy", "write:products");
		// Both branches build the same button. Users who fail the write:products policy get it
		// disabled rather than hidden.
		builder.AddAttribute(18, "Authorized", (RenderFragment<AuthenticationState>)(context => button => BuildAddButton(button, false)));
		builder.AddAttribute(19, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => button => BuildAddButton(button, true)));
		builder.CloseComponent();
	}

	private void BuildAddButton(RenderTreeBuilder builder, bool disabled)
	{
		builder.OpenComponent<MudButton>(0);
		// When the button is enabled, sequence 1 is simply skipped. Sequence numbers only need to
		// stay fixed and increasing.
		if (disabled)
			builder.AddAttribute(1, "Disabled", true);
		builder.AddAttribute(2, "Variant", Variant.Filled);
		builder.AddAttribute(3, "StartIcon", AddIcon);
		builder.AddAttribute(4, "Size", Size.Medium);
		builder.AddAttribute(5, "Color", Color.Primary);
		builder.AddAttribute(6, "Class", "ma-2");
		builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, InvokeAddDialog));
		builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Add Product")));
		builder.CloseComponent();
	}

	private void BuildColumns(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PropertyColumn<ListProductResponse, string>>(0);
		// The column titled Name shows the Description property.
		builder.AddAttribute(1, "Property", (Expression<Func<ListProductResponse, string>>)(x => x.Description));
		builder.AddAttribute(2, "Title", "Name");
		builder.CloseComponent();

		builder.OpenComponent<PropertyColumn<ListProductResponse, string>>(3);
		builder.AddAttribute(4, "Property", (Expression<Func<ListProductResponse, string>>)(x => x.Sku));
		builder.AddAttribute(5, "Title", "Product Code");
		builder.CloseComponent();

		builder.OpenComponent<TemplateColumn<ListProductResponse>>(6);
		builder.AddAttribute(7, "CellClass", "d-flex justify-end");
		builder.AddAttribute(8, "CellTemplate", (RenderFragment<CellContext<ListProductResponse>>)(context => cell =>
		{
			cell.OpenComponent<MudStack>(0);
			cell.AddAttribute(1, "Row", true);
			cell.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
			{
				stack.OpenComponent<MudIconButton>(0);
				stack.AddAttribute(1, "Variant", Variant.Outlined);
				stack.AddAttribute(2, "Icon", OpenIcon);
				stack.AddAttribute(3, "Size", Size.Medium);
				stack.AddAttribute(4, "Color", Color.Primary);
				stack.AddAttribute(5, "Class", "ma-2");
				// A relative link to the product's own page, built from the row's Id.
				stack.AddAttribute(6, "Href", $"products/{context.Item.Id}");
				stack.CloseComponent();
			}));
			cell.CloseComponent();
		}));
		builder.CloseComponent();
	}
}
