// Stand-in for the NuGet package Xamarin.CommunityToolkit: namespaces the app only imports
// (Xamarin.CommunityToolkit.Extensions, .Helpers); nothing in them is called.
namespace Xamarin.CommunityToolkit.Extensions
{
}

namespace Xamarin.CommunityToolkit.Helpers
{
}
