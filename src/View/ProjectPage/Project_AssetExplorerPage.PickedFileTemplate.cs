/*
 * Builds the display for one picked file: three labels are bound to the file name, full path and
 * content type of the grid's binding context. They are stacked one per row in a single-column
 * grid, which is returned as an object.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using ProjectStoryBinMaker.ViewModel.FileManager;

namespace ProjectStoryBinMaker.View.ProjectPage;

public partial class Project_AssetExplorerPage : ContentPage
{
	private sealed partial class PickedFileTemplate
	{
		internal object LoadDataTemplate()
		{
			Label fileNameLabel = new Label
			{
				Margin = new Thickness(10.0, 0.0)
			};
			// The format wraps the name in double quotes, so a file named report.txt shows as
			// "report.txt".
			fileNameLabel.SetBinding(Label.TextProperty, new Binding(nameof(PickedFileViewModel.FileName), stringFormat: "\"{0}\""));
			// A dynamic resource reference follows later changes to the resource under this key.
			fileNameLabel.SetDynamicResource(Label.TextColorProperty, "Secondary");

			// The 30-unit horizontal margin indents the path and content type past the 10-unit
			// file name.
			Label fullPathLabel = new Label
			{
				Margin = new Thickness(30.0, 0.0)
			};
			fullPathLabel.SetBinding(Label.TextProperty, new Binding(nameof(PickedFileViewModel.FullPath)));
			fullPathLabel.SetDynamicResource(Label.TextColorProperty, "Black");

			Label contentTypeLabel = new Label
			{
				Margin = new Thickness(30.0, 0.0)
			};
			contentTypeLabel.SetBinding(Label.TextProperty, new Binding(nameof(PickedFileViewModel.ContentType)));
			contentTypeLabel.SetDynamicResource(Label.TextColorProperty, "OffBlack");

			Grid grid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto)
				}
			};
			// Arguments are column, then row.
			grid.Add(fileNameLabel, 0, 0);
			grid.Add(fullPathLabel, 0, 1);
			grid.Add(contentTypeLabel, 0, 2);
			return grid;
		}
	}
}
