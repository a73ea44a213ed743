namespace Common.Contracts;

internal static class MobileNumber
{
    /// <summary>
    /// Empty is allowed. Otherwise digits and spaces with an optional leading +, 8 to 15 digits.
    /// Returns an empty string when valid, else the message.
    /// </summary>
    public static string Validate(string? mobile)
    {
        if (string.IsNullOrWhiteSpace(mobile))
        {
            return string.Empty;
        }

        var text = mobile.Trim();
        if (text.StartsWith('+'))
        {
            text = text[1..];
        }

        var digits = 0;
        foreach (var c in text)
        {
            if (char.IsAsciiDigit(c))
            {
                digits++;
            }
            else if (c != ' ')
            {
                return "Mobile number may only contain digits, spaces and a leading +";
            }
        }

        return digits is >= 8 and <= 15 ? string.Empty : "Mobile number must have 8 to 15 digits";
    }
}
