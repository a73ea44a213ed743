/*
 * Product API contracts: read and write scopes plus create, get, list and update shapes. Only the
 * list entry exposes Statindex.
 */
namespace Common.Contracts.Products;

public static class Permissions
{
    public const string ReadProducts = "read:products";
    public const string WriteProducts = "write:products";
}

/// <summary>
/// Description and Sku default to empty strings, while the update request uses nullable strings.
/// </summary>
public class CreateProductRequest
{
    public bool Enabled { get; set; }
    public string Description { get; set; } = string.Empty;
    public string Sku { get; set; } = string.Empty;
}

public class CreateProductResponse
{
    public int Id { get; set; }
}

public class GetProductRequest
{
    public int Id { get; set; }
}

public class GetProductResponse
{
    public int Id { get; set; }
    public string? Description { get; set; }
    public string? Sku { get; set; }
    public bool Enabled { get; set; }
}

public class ListProductRequest
{
    public int PageSize { get; set; }
    public int PageNumber { get; set; }
    public string? SearchString { get; set; }
    public string? SortBy { get; set; }
    public bool SortDescending { get; set; }
}

/// <summary>
/// Description cannot be null here, but it is nullable in GetProductResponse.
/// </summary>
public class ListProductResponse
{
    public int Id { get; set; }
    public string Description { get; set; } = string.Empty;
    public string? Sku { get; set; }
    /// <summary>The product's position in event statistics.</summary>
    public int Statindex { get; set; }
}

/// <summary>
/// Enabled is a plain bool, so a request that omits it sets false.
/// </summary>
public class UpdateProductRequest
{
    public int Id { get; set; }
    public string? Description { get; set; }
    public bool Enabled { get; set; }
    public string? Sku { get; set; }
}

public class UpdateProductResponse
{
    public int Id { get; set; }
}
