/*
 * Builds the app's Shell and registers each view under a string route, so Shell navigation can
 * reach pages by name without listing them in the shell markup.
 */
using TyckTill.Views;

namespace TyckTill;
public partial class AppShell : Shell
{
	public AppShell()
	{
		InitializeComponent();

		// Each route string must match the name used when navigating to that page.
		Routing.RegisterRoute("HomePage", typeof(HomePage));
		Routing.RegisterRoute("CategoryPage", typeof(CategoryPage));
		Routing.RegisterRoute("CitizenWordPage", typeof(CitizenWordPage));
		Routing.RegisterRoute("DescriptionPage", typeof(DescriptionPage));
		Routing.RegisterRoute("LocationPage", typeof(LocationPage));
		Routing.RegisterRoute("PhotoPage", typeof(PhotoPage));
		Routing.RegisterRoute("ContactPage", typeof(ContactPage));
		Routing.RegisterRoute("HelpPage", typeof(HelpPage));
		Routing.RegisterRoute("SubmitPage", typeof(SubmitPage));
	}
}
