/*
 * A MAUI view that lists projects, binds to a view model taken from the app's service container,
 * and hands a tapped project to that view model to open.
 */
using Microsoft.Maui.Controls.Xaml;
using ProjectStoryBinMaker.Model;
using ProjectStoryBinMaker.ViewModel.Controls;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace ProjectStoryBinMaker.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ProjectsList : ContentView
{
    private ProjectsListViewModel _viewModel;

    public ProjectsList()
    {
        InitializeComponent();
                                         // GetRequiredService throws if the view model is not
                                         // registered.
                                         _viewModel = App.Current.Services.GetRequiredService<ProjectsListViewModel>();

		BindingContext = _viewModel;
    }

    private void OnProjectSelected(object sender, SelectionChangedEventArgs e)
    {
        // Items that are not ObservableProjectDto become null and are skipped; the selection is
        // then cleared so the same project can be tapped again.
        var selectedProject = e.CurrentSelection.FirstOrDefault() as ObservableProjectDto;
        if (selectedProject != null)
        {
            _viewModel?.OpenProject(selectedProject);
        }
        ((Microsoft.Maui.Controls.CollectionView)sender).SelectedItem = null; 
    }

}
