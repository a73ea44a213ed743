// Stand-in for the Elsa Studio Shell package, which no registry here serves: the shell option the app sets.
namespace Elsa.Studio.Shell.Options;

public class ShellOptions
{
    public bool DisableAuthorization { get; set; }
}
