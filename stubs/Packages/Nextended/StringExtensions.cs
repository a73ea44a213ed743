// Stand-in for the Nextended.Core package, which no registry here serves: the one string extension the app calls.
namespace Nextended.Core.Extensions;

public static class StringExtensions
{
    public static bool IsNullOrEmpty(this string? s) => string.IsNullOrEmpty(s);
}
