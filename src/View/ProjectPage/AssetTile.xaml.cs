namespace ProjectStoryBinMaker.View.ProjectPage;

/// <summary>
/// One asset in the explorer's grid: thumbnail, name and path; a tap selects the asset and a
/// double tap opens a folder.
/// </summary>
public partial class AssetTile : Grid
{
    public AssetTile()
    {
        InitializeComponent();
    }
}
