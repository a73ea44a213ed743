namespace Common.Contracts.Email.CustomerStock;

public class GetCustomerStockEmailRequest
{
    public int CustomerId { get; set; }
    /// <summary>Sortable date text ("s" format), or null for now.</summary>
    public string? DateEffective { get; set; }
}

public class SendCustomerStockEmailResponse
{
    public int Id { get; set; }
}
