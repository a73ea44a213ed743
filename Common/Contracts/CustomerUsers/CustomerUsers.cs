/*
 * Defines the customer user contracts used by ICustomerUsersApi. Create posts
 * CreateCustomerUserRequest and gets back the new id as text. Update sends every field, while
 * Patch sends only Enabled. Permission scopes and a mobile check sit alongside the contracts.
 */
namespace Common.Contracts.CustomerUsers;

public static class Permissions
{
    public const string ReadCustomerUsers = "read:customerusers";
    public const string WriteCustomerUsers = "write:customerusers";
}

public static class Validator
{
    /// <summary>
    /// Passes straight to MobileNumber.Validate, the same as the AdminUsers Validator.
    /// </summary>
    public static string ValidateMobile(string? mobile) => MobileNumber.Validate(mobile);
}

public class CreateCustomerUserRequest
{
    public bool Enabled { get; set; }
    public int? CustomerId { get; set; }
    public bool? AccessLH { get; set; }
    public bool? AccessWeb { get; set; }
    public string? AccessCode { get; set; }
    public string? Email { get; set; }
    /// <summary>
    /// Unlike the nullable fields above, these three start as empty strings, so they are never null
    /// when sent.
    /// </summary>
    public string FirstName { get; set; } = string.Empty;
    public string Surname { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
}

public class GetCustomerUserRequest
{
    public int Id { get; set; }
}

public class GetCustomerUserResponse
{
    public int Id { get; set; }
    public string? FirstName { get; set; }
    public string? Surname { get; set; }
    public string? Mobile { get; set; }
    public string? Email { get; set; }
    public bool? AccessLH { get; set; }
    public bool? AccessWeb { get; set; }
    public string? AccessCode { get; set; }
    public string? Discriminator { get; set; }
    public string? AuthId { get; set; }
    public bool? Enabled { get; set; }
    public int? CustomerId { get; set; }
    public string? CustomerName { get; set; }
}

public class ListCustomerUsersRequest
{
    public int? CustomerId { get; set; }
    /// <summary>
    /// Always sent as query values, even when left at 0. CustomerId can stay null.
    /// </summary>
    public int PageSize { get; set; }
    public int PageNumber { get; set; }
}

public class ListCustomerUserResponse
{
    public int Id { get; set; }
    public string? FirstName { get; set; }
    public string? Surname { get; set; }
    public string? Discriminator { get; set; }
    public bool? AccessLH { get; set; }
    public bool? AccessWeb { get; set; }
    public bool Enabled { get; set; }
}

public class PatchCustomerUserRequest
{
    public int Id { get; set; }
    /// <summary>
    /// Not nullable, and a new instance holds false, so a patch sent without setting this disables
    /// the user.
    /// </summary>
    public bool Enabled { get; set; }
}

public class PatchCustomerUserResponse
{
    public int Id { get; set; }
}

public class UpdateCustomerUserRequest
{
    public int Id { get; set; }
    public string? AccessCode { get; set; }
    /// <summary>
    /// Always sent on update, so an unset flag goes as false.
    /// </summary>
    public bool AccessLH { get; set; }
    public bool AccessWeb { get; set; }
    public int? CustomerId { get; set; }
    public bool? Enabled { get; set; }
    public string? FirstName { get; set; }
    public string? Surname { get; set; }
    public string? Email { get; set; }
    public string? Mobile { get; set; }
}

public class UpdateCustomerUserResponse
{
    public int Id { get; set; }
}
