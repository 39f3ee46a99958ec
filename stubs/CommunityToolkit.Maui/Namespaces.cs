// Stands in for CommunityToolkit.Maui namespaces that the app names only in using lines.
namespace CommunityToolkit.Maui.Core
{
    internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Extensions
{
    internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Views
{
    internal static class NamespaceMarker { }
}
