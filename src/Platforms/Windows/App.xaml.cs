/*
 * WinUI application class that builds the shared app through MauiProgram.
 */
namespace ProjectStoryBinMaker.WinUI;

public partial class App : MauiWinUIApplication
{
	public App()
	{
		this.InitializeComponent();
	}

	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
