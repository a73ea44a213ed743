/*
 * Defines the customer contracts for ICustomersApi, plus a FluentValidation validator for the
 * create form. The validator also exposes ValidateValue, which checks one named property at a time
 * so a form can show errors per field. List requests carry the filters, tags, paging and sort
 * options as query values. Update sends Tag as a non-null string and spells the code property
 * Customercode.
 */
using FluentValidation;

namespace Common.Contracts.Customers;

public static class Permissions
{
    public const string ReadCustomers = "read:customers";
    public const string WriteCustomers = "write:customers";
}

public class CreateCustomerRequest
{
    public int BillingRegionId { get; set; }
    public int RegionId { get; set; }
    public bool Enabled { get; set; }
    public bool IsStaff { get; set; }
    public bool OnHold { get; set; }
    public string Company { get; set; } = string.Empty;
    public string CustomerCode { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
}

public class CreateCustomerResponse
{
    public int Id { get; set; }
}

public class CreateCustomerRequestValidator : AbstractValidator<CreateCustomerRequest>
{
    public CreateCustomerRequestValidator()
    {
        // Every rule runs on every full validation. No cascade mode is set, so one property can
        // report more than one message.
        RuleFor(x => x.Company).NotEmpty();
        RuleFor(x => x.CustomerCode).NotEmpty();
        RuleFor(x => x.Email).NotEmpty().EmailAddress();
        // Both region ids start at 0 and must be above 0, so they fail until the caller chooses a
        // region.
        RuleFor(x => x.BillingRegionId).GreaterThan(0);
        RuleFor(x => x.RegionId).GreaterThan(0);
    }

    /// <summary>
    /// Validates one property of the model, for MudForm's Validation parameter.
    /// </summary>
    public Func<object, string, Task<IEnumerable<string>>> ValidateValue => async (model, propertyName) =>
    {
        // IncludeProperties keeps only the rules for the named property, so propertyName must
        // match the member name, such as "Email". The cast throws InvalidCastException if the
        // model is not a CreateCustomerRequest.
        var context = ValidationContext<CreateCustomerRequest>.CreateWithOptions(
            (CreateCustomerRequest)model, options => options.IncludeProperties(propertyName));
        var result = await ValidateAsync(context);
        // A valid value yields an empty array. For example, an empty Company yields only the
        // NotEmpty message for Company.
        return result.IsValid ? Array.Empty<string>() : result.Errors.Select(e => e.ErrorMessage);
    };
}

public class GetCustomerRequest
{
    public int Id { get; set; }
}

public class GetCustomerResponse
{
    public int Id { get; set; }
    public string? Company { get; set; }
    public string? CustomerCode { get; set; }
    public string? Email { get; set; }
    public bool Enabled { get; set; }
    /// <summary>Comma separated tags.</summary>
    public string? Tag { get; set; }
    public int RegionId { get; set; }
    public int BillingRegionId { get; set; }
    public bool OnHold { get; set; }
    public bool IsStaff { get; set; }
    public bool TestCustomer { get; set; }
    public string? RegionName { get; set; }
}

public class GetCustomerStockRequest
{
    public int Id { get; set; }
    /// <summary>
    /// When set, this is written into the query by QueryValueFormatter in ISO 8601 round-trip form.
    /// </summary>
    public DateTime? DateEffective { get; set; }
}

public class GetCustomerStockResponse
{
    public List<ProductQuantity>? Products { get; set; }
}

public class ProductQuantity
{
    public string? ProductDescription { get; set; }
    public string? ProductSku { get; set; }
    public int Quantity { get; set; }
}

public class ListCustomersRequest
{
    public int? Id { get; set; }
    public int? RegionId { get; set; }
    public string? SearchString { get; set; }
    public bool? Enabled { get; set; }
    public bool? IsStaff { get; set; }
    public bool? OnHold { get; set; }
    public bool? TestCustomer { get; set; }
    public bool? TagSearchAll { get; set; }
    public int? BillingRegion { get; set; }
    /// <summary>
    /// Sent as repeated Tags keys, one for each entry.
    /// </summary>
    public List<string> Tags { get; set; } = new();
    /// <summary>
    /// Always sent as query values, even when left at 0.
    /// </summary>
    public int PageSize { get; set; }
    public int PageNumber { get; set; }
    public string? SortBy { get; set; }
    public bool SortDescending { get; set; }
}

public class ListCustomersResponse
{
    public int Id { get; set; }
    public string? Company { get; set; }
    public int RegionId { get; set; }
    public string? CustomerCode { get; set; }
    public bool OnHold { get; set; }
    public string? BillingRegionName { get; set; }
    public string? Tag { get; set; }
}

public class UpdateCustomerRequest
{
    public int Id { get; set; }
    public string? Company { get; set; }
    public string? Email { get; set; }
    public bool Enabled { get; set; }
    /// <summary>
    /// Not nullable and defaults to an empty string, so an update always sends a Tag value.
    /// </summary>
    public string Tag { get; set; } = string.Empty;
    public int BillingRegionId { get; set; }
    public int RegionId { get; set; }
    /// <summary>
    /// Under the web JSON defaults this serializes as "customercode", unlike "customerCode"
    /// elsewhere. Reading is case-insensitive.
    /// </summary>
    public string? Customercode { get; set; }
    public bool OnHold { get; set; }
    public bool IsStaff { get; set; }
}

public class UpdateCustomerResponse
{
    public int Id { get; set; }
}
