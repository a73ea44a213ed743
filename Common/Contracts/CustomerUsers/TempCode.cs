/*
 * Holds the request and response for issuing a temporary code to a customer user: the request
 * gives the user's id and an expiry, and the response returns the code with its expiry.
 */
namespace Common.Contracts.CustomerUsers.TempCode;

public class CreateTempCodeRequest
{
    public int Id { get; set; }
    public DateTime ExpiryTime { get; set; }
}

public class CreateTempCodeResponse
{
    public string Code { get; set; } = string.Empty;
    public DateTime ExpiryTime { get; set; }
}
