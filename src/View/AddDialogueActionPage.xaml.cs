/*
 * Defines a compiled XAML page whose constructor receives its view model and binds the page's
 * controls to it.
 */
using F4P4StoryLib.StoryLibExternal;
using F4P4StoryLib.StoryLibExternal.Action;
using Microsoft.Maui.Controls.Xaml;
using ProjectStoryBinMaker.ViewModel;

namespace ProjectStoryBinMaker.View;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AddDialogueActionPage : ContentPage
{
	public AddDialogueActionPage(AddDialoguePageViewModel ViewModel)
	{
		InitializeComponent();
		// Assigned after InitializeComponent, so the XAML bindings resolve against this view
		// model.
		BindingContext = ViewModel;
	}
}
