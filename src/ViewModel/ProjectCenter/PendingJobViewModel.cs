/*
 * Holds the displayed state of a background job: texts, creation time, status, progress, untyped
 * owner and result slots, and a cancellation source. The toolkit generates observable properties
 * from the private fields, and progress changes also notify the derived text properties so bound
 * views refresh them.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using ProjectStoryBinMaker.ViewModel;

namespace ProjectStoryBinMaker.ViewModel.ProjectCenter;

public partial class PendingJobViewModel : ObservableObject
{
    public bool IsFinished { get; set; } = false;
    
    public object JobOwner { get; set; }
    
    public Type JobOwnerType { get; set; }
    
    public object JobResult { get; set; }
    
    public Type JobResultType { get; set; }
    
    public CancellationTokenSource AssignedCancellationTokenSource { get; set; }
    
    /// <summary>
    /// Negative progress values mean not reported; a missing date, status or id becomes the current
    /// time, "Unknown" or a new GUID string.
    /// </summary>
    public PendingJobViewModel(string title, string description, DateTime? createdDate = null,
        string Status = null, long Progress = -1, long ProgressMax = -1, float ProgressPercent01 = -1, string guid = null)
    {
        jobTitle = title;
        jobDescription = description;
        jobCreatedAt = createdDate ?? DateTime.Now;
        jobStatus = Status ?? "Unknown";
        jobProgress = Progress;
        jobProgressMax = ProgressMax;
        jobProgressPercent01 = ProgressPercent01;
        jobGUID = guid ?? Guid.NewGuid().ToString();
    }

    public string jobGUID { get; private set; }
    
    [ObservableProperty] private string jobTitle;
    
    [ObservableProperty] private string jobDescription;
    
    [ObservableProperty] private DateTime jobCreatedAt;
    
    [ObservableProperty] string jobStatus;
    
    [ObservableProperty, NotifyPropertyChangedFor(nameof(JobProgressText))] long jobProgress;
    
    [ObservableProperty, NotifyPropertyChangedFor(nameof(JobProgressText))] long jobProgressMax;
    
    [ObservableProperty, NotifyPropertyChangedFor(nameof(JobProgressPercentText))] float jobProgressPercent01;
    
    /// <summary>
    /// A positive max gives count over max, e.g. 3 and 10 give "3/10"; otherwise only the count
    /// shows, so the default prints "-1".
    /// </summary>
    public string JobProgressText =>
        JobProgressMax > 0 ? $"{JobProgress}/{JobProgressMax}" : $"{JobProgress}";

    /// <summary>
    /// A fraction of 0.4567 becomes "45.67%"; zero or negative gives "N/A".
    /// </summary>
    public string JobProgressPercentText =>
        JobProgressPercent01 > 0 ? $"{JobProgressPercent01 * 100:F2}%" : $"N/A";
}
