/*
 * Holds the dialogue action edited on the add-dialogue page and offers an add command, both
 * generated by the MVVM toolkit.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using F4P4StoryLib.StoryLibExternal.Action.StoryActions;
using ProjectStoryBinMaker.Services;
using System.Threading.Tasks;

namespace ProjectStoryBinMaker.ViewModel
{
    public partial class AddDialoguePageViewModel : BaseViewModel
    {
        /// <summary>
        /// The toolkit generates a public Action property from this field, and the property raises
        /// change notifications.
        /// </summary>
        [ObservableProperty]
        DialogueAction action;

        [RelayCommand]
        async Task AddStoryAction()
        {

        }
    }
}
