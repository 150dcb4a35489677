/*
 * Builds the dependency-injection container when the app is constructed and keeps it in a static
 * provider. It then forces the light theme and shows the shell. GetViewModel resolves from that
 * shared provider, so it works only after the constructor has run.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Xaml;
using System;
using TyckTill.Interfaces;
using TyckTill.Services;
using TyckTill.ViewModels;

namespace TyckTill
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class App : Application
	{
		protected static IServiceProvider ServiceProvider { get; set; }
		/// <summary>
		/// Returns null for an unregistered type and fails if called before any App is constructed.
		/// </summary>
		public static T GetViewModel<T>() where T : BaseViewModel => ServiceProvider.GetService<T>();

		public App(Action<IServiceCollection> platformServices = null)
		{
			InitializeComponent();

			ConfigureContainer(platformServices);

			if (Application.Current != null)
			{
				Application.Current.UserAppTheme = AppTheme.Light;
			}
			// Created after the container is built, so pages the shell creates can resolve their
			// view models.
			MainPage = new AppShell();
		}

		static void ConfigureContainer(Action<IServiceCollection> platformServices)
		{
			var services = new ServiceCollection();
			// Platform registrations are added first, so for an interface also registered below,
			// GetService returns the later registration.
			platformServices?.Invoke(services);

			// ViewModels
			services.AddTransient<CategoryPageViewModel>();
			services.AddTransient<ContactPageViewModel>();
			services.AddTransient<DescriptionPageViewModel>();
			services.AddTransient<HelpPageViewModel>();
			services.AddTransient<HomePageViewModel>();
			services.AddTransient<LocationViewModel>();
			services.AddTransient<LoginViewModel>();
			services.AddTransient<PhotoPageViewModel>();
			services.AddTransient<SubmitPageViewModel>();
			services.AddTransient<CitizenWordPageViewModel>();

			// Services
			services.AddSingleton<IRestService, RestService>();
			services.AddTransient<IAccessibilityService, MauiTyckTillApp.AccessibilityService>();
			services.AddSingleton<IImageUtil, MauiTyckTillApp.ImageUtil>();
			services.AddSingleton<ILocalStorage, LocalStorage>();
			services.AddSingleton<IMeapService, MeapService>();
			services.AddSingleton<ILocationService, LocationService>();
			services.AddSingleton<ICategoryService, CategoryService>();
			services.AddSingleton<ICitizenWordService, CitizenWordService>();
            services.AddSingleton<IPhotoService, PhotoService>();

			// Each GetViewModel call returns a new view model, since they are transient; all
			// services except the accessibility service are singletons shared by every view model.
			ServiceProvider = services.BuildServiceProvider();
		}

		protected override void OnStart()
		{
		}

		protected override void OnSleep()
		{
		}

		protected override void OnResume()
		{
		}
	}
}
