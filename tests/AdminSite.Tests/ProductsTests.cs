using AdminSite.Features.Products;
using AdminSite.Shared;
using Microsoft.Extensions.DependencyInjection;
using Store = Backend.Store;

namespace AdminSite.Tests;

public class ProductsTests : AppTestContext
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private Store Store => Backend.Services.GetRequiredService<Store>();

    [Fact]
    public void Probe()
    {
        var page = RenderInLayout<List>();
        page.WaitForAssertion(() => Assert.Contains("Bath Towel", page.Markup), Wait);
        File.WriteAllText("/tmp/de/products.html", page.Markup);
        var d = RenderInLayout<Detail>(("Id", "1"));
        d.WaitForAssertion(() => Assert.Contains("Bath Towel", d.Markup), Wait);
        var n = RenderInLayout<Detail>(("Id", "99"));
        n.WaitForAssertion(() => Assert.Contains("Product Not found", n.Markup), Wait);
    }
}
