// Stand-in for the NuGet package Xamarin.CommunityToolkit: namespaces the app only imports
// (Xamarin.CommunityToolkit.Extensions, .Helpers); nothing in them is called.
namespace Xamarin.CommunityToolkit.Extensions
{
    // An empty namespace does not exist for the compiler; this keeps the using directives valid.
    internal static class NamespaceMarker { }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    // An empty namespace does not exist for the compiler; this keeps the using directives valid.
    internal static class NamespaceMarker { }
}
