using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;

namespace TyckTill;

public static class MauiProgram
{
    /// <summary>
    /// Called by the platform that starts the app.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
        return builder.Build();
    }
}
