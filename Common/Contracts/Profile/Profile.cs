/*
 * Mobile-number check for profiles, passing straight to MobileNumber.Validate.
 */
namespace Common.Contracts.Profile;

public static class Validator
{
    public static string ValidateMobile(string? mobile) => MobileNumber.Validate(mobile);
}
