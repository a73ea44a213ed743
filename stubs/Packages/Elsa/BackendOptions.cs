// Stand-in for the Elsa Studio package, which no registry here serves: where the workflow server's API is.
namespace Elsa.Studio.Backend;

public class BackendOptions
{
    public Uri Url { get; set; } = default!;
}
