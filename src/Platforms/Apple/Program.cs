using UIKit;

namespace ProjectStoryBinMaker;

public class Program
{
	// The iOS and Mac Catalyst entry point: UIKit starts with the AppDelegate, which creates the app.
	static void Main(string[] args) => UIApplication.Main(args, null, typeof(AppDelegate));
}
