// Stand-in for Microsoft.AppCenter.Crashes (package Microsoft.AppCenter.Crashes). The code only imports
// the namespace, so the class carries no members.
namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
    }
}
