// Stands in for CommunityToolkit.Maui's AppBuilderExtensions: the toolkit has nothing to register here.
namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
