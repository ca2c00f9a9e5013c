/*
 * A Grid base class that turns platform handler attach and detach into overridable realize and
 * unrealize hooks for subclasses. It also takes the user and app-data services from the
 * application's service container when it is built.
 */
using ProjectStoryBinMaker.Services;

namespace ProjectStoryBinMaker.View;


public class AssetViewGrid : Grid
{

    private UserService _UserSvc;
    private AppDataService _AppDataSvc;

    public AssetViewGrid()
    {
		this.HandlerChanged += AssetViewGrid_HandlerChanged;
		this.BindingContextChanged += AssetViewGrid_BindingContextChanged;

        _UserSvc = App.Current.Services.GetRequiredService<UserService>();
        _AppDataSvc = App.Current.Services.GetRequiredService<AppDataService>();
    }

	private void AssetViewGrid_BindingContextChanged(object sender, EventArgs e)
	{

	}
	
	private void AssetViewGrid_HandlerChanged(object sender, EventArgs e)
	{
        // A non-null Handler means a platform view is now attached. Null means it was
        // disconnected.
        if (this.Handler != null)
        {
            OnItemRealized();
        }
        else
        {
            OnItemUnrealized();
        }
    }

    protected virtual void OnItemRealized() 
    {

    }

    protected virtual void OnItemUnrealized() 
    {

    }
}
