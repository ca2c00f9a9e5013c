/*
 * Gives shell view models a flyout width defaulting to 250, inherited unchanged by the startup
 * shell.
 */
using System.Runtime.CompilerServices;
using ProjectStoryBinMaker.ViewModel;

namespace ProjectStoryBinMaker.Shells.ViewModels;

public class ShellBaseViewModel : BaseViewModel
{
    public int FlyoutWidth { get; set; } = 250;
}
public class StartupShellViewModel : ShellBaseViewModel
{
}
