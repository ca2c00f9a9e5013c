/*
 * Application shell that registers the HomePage route, binds itself to a view model resolved from
 * the app's service container, and passes each appearance on to that view model.
 */
using ProjectStoryBinMaker.Shells.ViewModels;
using ProjectStoryBinMaker.View;

namespace ProjectStoryBinMaker;

public partial class ProjectShell : Shell
{
    private ProjectShellViewModel _viewModel;

    public ProjectShell()
    {
        InitializeComponent();

        Routing.RegisterRoute("HomePage", typeof(HomePage));

        _viewModel = App.Current.Services.GetRequiredService<ProjectShellViewModel>();

        this.BindingContext = _viewModel;


        // Needs a window to exist before the shell is built, since indexing an empty Windows list
        // throws.
        App.Current.Windows[0].SizeChanged += Window_SizeChanged;
    }

    CancellationTokenSource WindowResizeCTS;
    private async void Window_SizeChanged(object sender, EventArgs e)
    {
    }

    protected override async void OnAppearing()
    {
        await _viewModel.OnAppearing();

    }
}
