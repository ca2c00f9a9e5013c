/*
 * Shared base for the view models: a busy flag, a page title, and IsNotBusy as the busy flag's
 * inverse.
 */
using CommunityToolkit.Mvvm.ComponentModel;
namespace ProjectStoryBinMaker.ViewModel
{
    public partial class BaseViewModel:ObservableObject
    {
        /// <summary>
        /// Setting IsBusy also raises a change for IsNotBusy, so bindings to either stay in step.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsNotBusy))]
        bool isBusy;
        [ObservableProperty]
        string title;

        public bool IsNotBusy => !IsBusy;
    }
}
