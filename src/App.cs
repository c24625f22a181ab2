using System.Windows;

namespace ZendaTec;

/// <summary>
/// The entry point: applies the cached language before any text is built, then runs the window.
/// </summary>
public sealed class App : Application
{
    [STAThread]
    public static void Main()
    {
        LocalizationService.Instance.InitialiseFromCache();
        new App().Run(new MainWindow());
    }
}
