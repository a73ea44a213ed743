// Stand-in for the LinenHub API's customer side: regions, billing regions, customers and their stock,
// the customer stock e-mail (recorded, not sent) and products.
using Common.Contracts.BillingRegions;
using Common.Contracts.Customers;
using Common.Contracts.Email.CustomerStock;
using Common.Contracts.Products;
using Common.Contracts.Regions;
using Common.Core.Models;

namespace Backend;

public static class ApiCustomers
{
    public static void Map(RouteGroupBuilder api)
    {
        api.MapGet("/regions", (HttpContext c, Store s) => Http.Run(s, () => Http.Page(
            s.Regions.Select(r => new ListRegionResponse { Id = r.Id, Name = r.Name }), null, false, r => r.Id, 1, 0)));

        api.MapGet("/billingregions", (HttpContext c, Store s) => Http.Run(s, () => ListBillingRegions(s, Http.Query<ListBillingRegionRequest>(c))));

        api.MapGet("/customers", (HttpContext c, Store s) => Http.Run(s, () => ListCustomers(s, Http.Query<ListCustomersRequest>(c), c)));
        api.MapGet("/customers/{id}", (HttpContext c, Store s) => Http.Run(s, () => GetCustomer(s, Http.Query<GetCustomerRequest>(c))));
        api.MapPost("/customers", (CreateCustomerRequest r, Store s) => Http.Run(s, () => CreateCustomer(s, r)));
        api.MapPut("/customers/{id}", (HttpContext c, UpdateCustomerRequest r, Store s) => Http.Run(s, () => UpdateCustomer(s, Http.Route(r, c))));
        api.MapGet("/customers/{id}/stock", (HttpContext c, Store s) => Http.Run(s, () => GetStock(s, Http.Query<GetCustomerStockRequest>(c))));

        api.MapPost("/email/customerstock", (HttpContext c, GetCustomerStockEmailRequest r, Store s) => Http.Run(s, () => SendStockEmail(s, r, c)));

        api.MapGet("/products", (HttpContext c, Store s) => Http.Run(s, () => ListProducts(s, Http.Query<ListProductRequest>(c))));
        api.MapGet("/products/{id}", (HttpContext c, Store s) => Http.Run(s, () => GetProduct(s, Http.Query<GetProductRequest>(c))));
        api.MapPost("/products", (CreateProductRequest r, Store s) => Http.Run(s, () => CreateProduct(s, r)));
        api.MapPut("/products/{id}", (HttpContext c, UpdateProductRequest r, Store s) => Http.Run(s, () => UpdateProduct(s, Http.Route(r, c))));
    }

    public static Customer Customer(Store s, int id) => s.Customers.FirstOrDefault(x => x.Id == id) ?? throw ApiError.NotFound("Customer", id);

    static PagedResponse<ListBillingRegionResponse> ListBillingRegions(Store s, ListBillingRegionRequest r) => Http.Page(
        s.BillingRegions.Where(b => r.ParentRegionId is null || b.ParentRegionId == r.ParentRegionId)
            .Select(b => new ListBillingRegionResponse { Id = b.Id, Name = b.Name }),
        null, false, b => b.Name, 1, 0);

    static PagedResponse<ListCustomersResponse> ListCustomers(Store s, ListCustomersRequest r, HttpContext context)
    {
        var inRegion = Http.InRegion(context, s, r.RegionId);
        var search = r.SearchString?.Trim();
        var tags = r.Tags.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()).ToList();
        var rows = s.Customers.Where(c =>
            (r.Id is null || c.Id == r.Id)
            && inRegion(c.RegionId)
            && (string.IsNullOrEmpty(search) || Http.Contains(c.Company, search) || Http.Contains(c.CustomerCode, search) || Http.Contains(c.Email, search) || Http.Contains(c.Tag, search))
            && (r.Enabled is null || c.Enabled == r.Enabled)
            && (r.IsStaff is null || c.IsStaff == r.IsStaff)
            && (r.OnHold is null || c.OnHold == r.OnHold)
            && (r.TestCustomer is null || c.TestCustomer == r.TestCustomer)
            && (r.BillingRegion is null || c.BillingRegionId == r.BillingRegion)
            && (tags.Count == 0 || (r.TagSearchAll == true
                ? tags.All(t => c.Tags.Contains(t, StringComparer.OrdinalIgnoreCase))
                : tags.Any(t => c.Tags.Contains(t, StringComparer.OrdinalIgnoreCase)))));
        return Http.Page(rows.Select(c => new ListCustomersResponse
        {
            Id = c.Id,
            Company = c.Company,
            RegionId = c.RegionId,
            CustomerCode = c.CustomerCode,
            OnHold = c.OnHold,
            BillingRegionName = s.BillingRegions.FirstOrDefault(b => b.Id == c.BillingRegionId)?.Name,
            Tag = c.Tag,
        }), r.SortBy, r.SortDescending, c => c.Id, r.PageNumber, r.PageSize);
    }

    static GetCustomerResponse GetCustomer(Store s, GetCustomerRequest r)
    {
        var c = Customer(s, r.Id);
        return new GetCustomerResponse
        {
            Id = c.Id,
            Company = c.Company,
            CustomerCode = c.CustomerCode,
            Email = c.Email,
            Enabled = c.Enabled,
            Tag = c.Tag,
            RegionId = c.RegionId,
            BillingRegionId = c.BillingRegionId,
            OnHold = c.OnHold,
            IsStaff = c.IsStaff,
            TestCustomer = c.TestCustomer,
            RegionName = s.Regions.FirstOrDefault(x => x.Id == c.RegionId)?.Name,
        };
    }

    static void CheckCustomer(Store s, int id, string? company, string? code, string? email, int regionId, int billingRegionId) => Http.Check(
        (string.IsNullOrWhiteSpace(company), "Company", "Company is required"),
        (string.IsNullOrWhiteSpace(code), "CustomerCode", "Customer code is required"),
        (s.Customers.Any(c => c.Id != id && string.Equals(c.CustomerCode, code?.Trim(), StringComparison.OrdinalIgnoreCase)), "CustomerCode", $"Customer code {code} is already used"),
        (string.IsNullOrWhiteSpace(email) || !email.Contains('@'), "Email", "A valid e-mail is required"),
        (s.Regions.All(x => x.Id != regionId), "RegionId", $"Region {regionId} does not exist"),
        (s.BillingRegions.All(x => x.Id != billingRegionId || x.ParentRegionId != regionId), "BillingRegionId", $"Billing region {billingRegionId} is not in region {regionId}"));

    static CreateCustomerResponse CreateCustomer(Store s, CreateCustomerRequest r)
    {
        CheckCustomer(s, 0, r.Company, r.CustomerCode, r.Email, r.RegionId, r.BillingRegionId);
        var customer = new Customer
        {
            Id = s.NextId(s.Customers, x => x.Id),
            Company = r.Company.Trim(),
            CustomerCode = r.CustomerCode.Trim(),
            Email = r.Email.Trim(),
            Enabled = r.Enabled,
            IsStaff = r.IsStaff,
            OnHold = r.OnHold,
            RegionId = r.RegionId,
            BillingRegionId = r.BillingRegionId,
        };
        s.Customers.Add(customer);
        return new CreateCustomerResponse { Id = customer.Id };
    }

    static UpdateCustomerResponse UpdateCustomer(Store s, UpdateCustomerRequest r)
    {
        var c = Customer(s, r.Id);
        CheckCustomer(s, c.Id, r.Company, r.Customercode, r.Email, r.RegionId, r.BillingRegionId);
        c.Company = r.Company!.Trim();
        c.CustomerCode = r.Customercode!.Trim();
        c.Email = r.Email!.Trim();
        c.Enabled = r.Enabled;
        c.Tag = string.Join(',', r.Tag.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        c.RegionId = r.RegionId;
        c.BillingRegionId = r.BillingRegionId;
        c.OnHold = r.OnHold;
        c.IsStaff = r.IsStaff;
        return new UpdateCustomerResponse { Id = c.Id };
    }

    /// <summary>
    /// Stock held by the customer up to the date (a date without a time covers that day): pickups add,
    /// returns take away, adjustments add their (negative) quantities. Products never moved are left out.
    /// </summary>
    public static Dictionary<int, int> Stock(Store s, int customerId, DateTime until)
    {
        var stock = new Dictionary<int, int>();
        foreach (var e in s.Events.Where(e => e.Enabled && e.CustomerId == customerId && e.TimeStamp <= until))
        {
            var sign = e.Movement switch { EventType.Pickup => 1, EventType.Return => -1, EventType.Adjustment => 1, _ => 0 };
            if (sign == 0) continue;
            foreach (var (index, quantity) in e.Counts)
            {
                stock[index] = stock.GetValueOrDefault(index) + sign * quantity;
            }
        }
        return stock;
    }

    static GetCustomerStockResponse GetStock(Store s, GetCustomerStockRequest r)
    {
        Customer(s, r.Id);
        var stock = Stock(s, r.Id, r.DateEffective is { } date ? Http.EndOf(date) : Http.Now);
        return new GetCustomerStockResponse
        {
            Products = s.Products.Where(p => stock.ContainsKey(p.Statindex)).OrderBy(p => p.Statindex).Select(p => new ProductQuantity
            {
                ProductDescription = p.Description,
                ProductSku = p.Sku,
                Quantity = stock[p.Statindex],
            }).ToList(),
        };
    }

    static SendCustomerStockEmailResponse SendStockEmail(Store s, GetCustomerStockEmailRequest r, HttpContext context)
    {
        var customer = Customer(s, r.CustomerId);
        Http.Check((string.IsNullOrWhiteSpace(customer.Email), "CustomerId", $"Customer {customer.Id} has no e-mail address"));
        var email = new EmailRequest
        {
            Id = s.NextId(s.EmailRequests, x => x.Id),
            CustomerId = customer.Id,
            DateEffective = r.DateEffective is null ? Http.Now : Http.ParseDate(r.DateEffective, "DateEffective"),
            RequestedBy = Auth.Caller(context, s)?.Email,
            RequestedAt = Http.Now,
        };
        s.EmailRequests.Add(email);
        return new SendCustomerStockEmailResponse { Id = email.Id };
    }

    public static Product Product(Store s, int id) => s.Products.FirstOrDefault(x => x.Id == id) ?? throw ApiError.NotFound("Product", id);

    static PagedResponse<ListProductResponse> ListProducts(Store s, ListProductRequest r)
    {
        var search = r.SearchString?.Trim();
        return Http.Page(s.Products
            .Where(p => string.IsNullOrEmpty(search) || Http.Contains(p.Description, search) || Http.Contains(p.Sku, search))
            .Select(p => new ListProductResponse { Id = p.Id, Description = p.Description, Sku = p.Sku, Statindex = p.Statindex }),
            r.SortBy, r.SortDescending, p => p.Id, r.PageNumber, r.PageSize);
    }

    static GetProductResponse GetProduct(Store s, GetProductRequest r)
    {
        var p = Product(s, r.Id);
        return new GetProductResponse { Id = p.Id, Description = p.Description, Sku = p.Sku, Enabled = p.Enabled };
    }

    static void CheckProduct(Store s, int id, string? description, string? sku) => Http.Check(
        (string.IsNullOrWhiteSpace(description), "Description", "Description is required"),
        (string.IsNullOrWhiteSpace(sku), "Sku", "SKU is required"),
        (s.Products.Any(p => p.Id != id && string.Equals(p.Sku, sku?.Trim(), StringComparison.OrdinalIgnoreCase)), "Sku", $"SKU {sku} is already used"));

    static CreateProductResponse CreateProduct(Store s, CreateProductRequest r)
    {
        CheckProduct(s, 0, r.Description, r.Sku);
        var product = new Product
        {
            Id = s.NextId(s.Products, x => x.Id),
            Description = r.Description.Trim(),
            Sku = r.Sku.Trim(),
            Enabled = r.Enabled,
            Statindex = s.Products.Select(p => p.Statindex).DefaultIfEmpty(-1).Max() + 1,
        };
        s.Products.Add(product);
        return new CreateProductResponse { Id = product.Id };
    }

    static UpdateProductResponse UpdateProduct(Store s, UpdateProductRequest r)
    {
        var p = Product(s, r.Id);
        CheckProduct(s, p.Id, r.Description, r.Sku);
        p.Description = r.Description!.Trim();
        p.Sku = r.Sku!.Trim();
        p.Enabled = r.Enabled;
        return new UpdateProductResponse { Id = p.Id };
    }
}
