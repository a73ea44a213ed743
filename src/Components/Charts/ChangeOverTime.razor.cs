/*
 * Chart card that shows Data[0] as today's total and the percentage change from Data[1] to
 * Data[0], and turns item values into heights as a percentage of a maximum.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace AdminSite.Components.Charts;

[Authorize]
public partial class ChangeOverTime : ComponentBase
{
    [Parameter]
    public int[] Data { get; set; }

    [Parameter]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public Color Color { get; set; }

    private int TotalToday
    {
        get
        {
            return Data is not {Length: not 0} ? 0 : Data[0];
        }
    }

    private float PercentageChange
    {
        get
        {
            if (Data is null || Data.Length <= 1)
                return 0;

            // Example: Data {150, 100} gives (150 - 100) / 100 * 100 = 50; when both values are 0
            // the result is NaN, so 0 is returned.
            var change = (double) (Data[0] - Data[1]) / Data[1] * 100;

            if (!double.IsNaN(change))
                return (float) Math.Round(change, 2);

            return 0;
        }
    }

    private int CalculateHeight(int itemValue, int maxValue)
    {
        // Example: item 30 with max 120 gives 25; negative results are clamped to 0.
        var percentage = (double) itemValue / maxValue;
        var height     = (int) (100 * percentage);
        return height < 0 ? 0 : height;
    }
}
