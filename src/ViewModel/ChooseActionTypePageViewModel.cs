/*
 * Lists every story action type for the user to pick, then navigates based on the pick. The
 * constructor fills AllActionTypes once from the enum's values. The choose command switches on the
 * chosen item's Type, and only the Dialogue case navigates. Every other value does nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ProjectStoryBinMaker.Model;
using System.Collections.ObjectModel;



namespace ProjectStoryBinMaker.ViewModel
{
    public partial class ChooseActionTypePageViewModel : BaseViewModel
    {
        [ObservableProperty]
        ObservableCollection<ActionType> allActionTypes;

        /// <summary>
        /// act on story action type chosen by user
        /// </summary>
        [RelayCommand]
        async Task ChoseActionType(ActionType Type)
        {
            switch(Type.Type)
            {
                case F4P4StoryLib.StoryLibExternal.Action.StoryActionType.Dialogue:
                    // A relative route pushes the page onto the current navigation stack.
                    await Shell.Current.GoToAsync("AddDialogueActionPage");
                    break;
                case F4P4StoryLib.StoryLibExternal.Action.StoryActionType.Selector:
                    break;
                case F4P4StoryLib.StoryLibExternal.Action.StoryActionType.None:
                    break;
                case F4P4StoryLib.StoryLibExternal.Action.StoryActionType.Condition:
                    break;
                case F4P4StoryLib.StoryLibExternal.Action.StoryActionType.CharacterEvent:
                    break;
            }
        }


        public ChooseActionTypePageViewModel()
        {
            AllActionTypes = new ObservableCollection<ActionType>();
            // Enum.GetValues returns the values sorted by their underlying numbers, so the list
            // follows that order, with each value wrapped in a new ActionType.
            foreach (var item in Enum.GetValues(typeof(F4P4StoryLib.StoryLibExternal.Action.StoryActionType)).Cast<F4P4StoryLib.StoryLibExternal.Action.StoryActionType>().ToArray())
            {
                AllActionTypes.Add(new ActionType() { Type = item });
            }
        }
    }
}
