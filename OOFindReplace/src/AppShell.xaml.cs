/*
 * Sets up the application shell and maps five page types to string route names, so navigation code
 * can open each page by name; this mapping happens in the constructor, after the shell's XAML is
 * loaded.
 */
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
            // Each route string is the same as its page class name, so navigation must use these
            // exact strings to reach the page.
            Routing.RegisterRoute("ParameterEntryPage", typeof(OOFindReplace.Desktop.Views.ParameterEntryPage));
            Routing.RegisterRoute("SetFindFormattingOptionsPage", typeof(OOFindReplace.Desktop.Views.SetFindFormattingOptionsPage));
            Routing.RegisterRoute("SetReplaceFormattingOptionsPage", typeof(OOFindReplace.Desktop.Views.SetReplaceFormattingOptionsPage));
            Routing.RegisterRoute("ImageFindReplacePage", typeof(OOFindReplace.Desktop.Views.ImageFindReplacePage));
        }
    }
}
