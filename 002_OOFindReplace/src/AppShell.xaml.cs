using Microsoft.Maui.Controls;
using OOFindReplace.Desktop.Views;


namespace OOFindReplace
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
            
            // Register routes for navigation by absolute URI
            Routing.RegisterRoute("ActivationPage", typeof(OOFindReplace.Desktop.Views.ActivationPage));
            // Pages registered here are reached by pushing a route name. MainPage and OptionsPage
            // are not listed because the shell markup already defines them as routes.
            // The pages below are looked up by name: they come with their view models.
            Routing.RegisterRoute("ParameterEntryPage", Type.GetType("OOFindReplace.Desktop.Views.ParameterEntryPage")!);
            Routing.RegisterRoute("SetFindFormattingOptionsPage", Type.GetType("OOFindReplace.Desktop.Views.SetFindFormattingOptionsPage")!);
            Routing.RegisterRoute("SetReplaceFormattingOptionsPage", Type.GetType("OOFindReplace.Desktop.Views.SetReplaceFormattingOptionsPage")!);
            Routing.RegisterRoute("ImageFindReplacePage", Type.GetType("OOFindReplace.Desktop.Views.ImageFindReplacePage")!);
        }
    }
}
