using System.Windows;
using System.Windows.Threading;

namespace SnippetStore;

/// <summary>
/// Shows the start window as a splash while the main window is created and loads the tree.
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        var startWindow = new StartWindow
        {
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            WindowStyle = WindowStyle.None
        };
        startWindow.dialogMessage1.Text = "SnippetStore";
        startWindow.dialogMessage2.Text = "Loading snippets...";
        startWindow.Show();
        // Lets the start window draw itself before the main window loads the tree.
        startWindow.Dispatcher.Invoke(DispatcherPriority.Render, () => { });

        MainWindow = new MainWindow();
        startWindow.Close();
        MainWindow.Show();
    }
}
