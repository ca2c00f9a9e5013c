/*
 * An empty text editor view model with a parameterless constructor.
 */
namespace ProjectStoryBinMaker.ViewModel.ProjectPage
{
    public class Project_TextEditorViewModel
    {
        public Project_TextEditorViewModel() { }
    }
}
