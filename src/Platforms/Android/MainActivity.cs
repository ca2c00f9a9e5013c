/*
 * Launcher activity hosting the MAUI app under the splash theme.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace ProjectStoryBinMaker;

/// <summary>
/// The listed configuration changes don't recreate the activity; SingleTop reuses an instance
/// already on top.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
}
