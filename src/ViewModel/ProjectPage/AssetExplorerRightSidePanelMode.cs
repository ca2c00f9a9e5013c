/*
 * Eight modes for the right side panel; None is 0, so an unset value yields None.
 */
namespace ProjectStoryBinMaker.ViewModel.ProjectPage;

public enum AssetExplorerRightSidePanelMode
{
    None,
    AssetDetails,
    Create,
    Upload,
    Move,
    Download,
    Edit,
    Delete
}
