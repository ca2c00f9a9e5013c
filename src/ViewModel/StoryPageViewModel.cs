/*
 * Lets the story page start adding an action or open an existing one, routing by the action's
 * type; only dialogue actions lead to a page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProjectStoryBinMaker.View;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using F4P4StoryLib.StoryLibExternal.Action;
using F4P4StoryLib.StoryLibExternal.Action.Interfaces;
using F4P4StoryLib.StoryLibExternal.Action.StoryActions;

namespace ProjectStoryBinMaker.ViewModel
{
    public partial class StoryPageViewModel : BaseViewModel
    {


        [RelayCommand]
        async Task AddStoryAction()
        {
            // A route without the // prefix is relative, so the chooser page is pushed onto the
            // current navigation stack.
            await Shell.Current.GoToAsync(nameof(ChooseStoryActionTypePage));
        }

        [RelayCommand]
        async Task ShowStoryAction(IStoryAction Action)
        {
            if (Action == null)
            {
                await App.Current.MainPage.DisplayAlert("Error", "Action was null", "close");
                return;
            }
            switch (Action.Type)
            {
                case StoryActionType.Dialogue:
                    // Passes the action under the key Action with animation off; the cast throws
                    // if an action typed as Dialogue is not a DialogueAction.
                    await Shell.Current.GoToAsync(nameof(AddDialogueActionPage), false, new Dictionary<string, object>()
                    {
                        ["Action"] = (DialogueAction)Action
                    });
                    break;                
                // The remaining types open nothing.
                case StoryActionType.Unknown:
                    break;
                case StoryActionType.Invalid:
                    break;
                case StoryActionType.System:
                    break;
                case StoryActionType.Route:
                    break;
            }
        }
    }
}
