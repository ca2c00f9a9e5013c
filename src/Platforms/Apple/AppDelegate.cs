/*
 * Apple-platform application delegate, registered as AppDelegate, that builds the app from
 * MauiProgram.CreateMauiApp.
 */
using Foundation;

namespace ProjectStoryBinMaker;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
