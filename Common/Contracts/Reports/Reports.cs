using System.Globalization;
using System.Text;

namespace Common.Contracts.Reports;

public static class Permissions
{
    public const string ReadReports = "read:reports";
}

/// <summary>Report metadata: product columns, keyed by the index into each row's lists.</summary>
public class ReportMeta
{
    public Dictionary<int, string> Products { get; set; } = new();
}

/// <summary>Builds RFC 4180 CSV text and returns it as UTF-8 bytes.</summary>
internal sealed class CsvBuilder
{
    private readonly StringBuilder _text = new();

    public void AddRow(IEnumerable<object?> values)
    {
        var first = true;
        foreach (var value in values)
        {
            if (!first)
            {
                _text.Append(',');
            }
            first = false;
            _text.Append(Escape(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty));
        }
        _text.Append("\r\n");
    }

    public byte[] ToBytes() => Encoding.UTF8.GetBytes(_text.ToString());

    private static string Escape(string field)
    {
        if (field.IndexOfAny([',', '"', '\r', '\n']) < 0)
        {
            return field;
        }
        return $"\"{field.Replace("\"", "\"\"")}\"";
    }

    /// <summary>The value at index in list, or 0 when the list is shorter.</summary>
    public static int At(List<int>? list, int index) =>
        list is not null && index >= 0 && index < list.Count ? list[index] : 0;
}
