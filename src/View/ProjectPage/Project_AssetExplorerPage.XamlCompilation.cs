using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Graphics; 
using ProjectStoryBinMaker.ViewModel.FileManager;
using ProjectStoryBinMaker.ViewModel.ProjectPage;

namespace ProjectStoryBinMaker.View.ProjectPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Project_AssetExplorerPage : ContentPage
    {
    }
}
