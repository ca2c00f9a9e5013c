/*
 * Builds the asset explorer page in code: a status row, a search and toolbar row bound to
 * view-model commands, an asset grid whose column count is bound to AssetsGridSpan, and a right
 * panel of stacked tab borders. The page's BindingContext supplies every binding path.
 * CheckScreenSize turns the page width into that column count.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using ProjectStoryBinMaker.ViewModel;
using F4P4StoryLib.StoryLibExternal.Asset;
using CommunityToolkit.Mvvm.Messaging;
using ProjectStoryBinMaker.Utils;
using Microsoft.Maui.Controls.Shapes;
using ProjectStoryBinMaker.ViewModel.FileManager;
using ProjectStoryBinMaker.ViewModel.ProjectPage;
using ProjectStoryBinMaker.Controls;

namespace ProjectStoryBinMaker.View.ProjectPage;

public partial class Project_AssetExplorerPage : ContentPage
{
    private DisplayOrientation cachedOrientation;
    private bool cacheComplete = false;
    private bool gridSwitchFor9 = false;

    private Project_AssetExplorerPage MainPageRef;
    private Button OpenRightFlyoutBtn;
    private CollectionView AssetsCollectionView;
    private ContentView RightFlyout;
    private Grid RPTabContainer;
    private Border RPTab1;
    private Border RPTab2;
    private Border RPTab3;
    private Border RPTab4;
    private Border RPTab5;
    private Border RPTab6;
    private Border RPTab7;
    private Border RPTab8;
    private TapGestureRecognizer PickFileTGR;
    private TapGestureRecognizer UploadFileTGR;

    /// <summary>
    /// RightFlyout shares row 2 with the asset grid and is end-aligned, so it overlays the grid's
    /// right side. All eight RPTab borders share RPTabContainer's single cell, so IsVisible decides
    /// which one shows.
    /// </summary>
    private void InitializeComponent()
    {
        MainPageRef = this;
        Title = "Assets";
        Shell.SetNavBarIsVisible(this, true);
        SizeChanged += MainPageRef_SizeChanged;

        var pageGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(new GridLength(50)),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };

        // Status bar row
        var statusGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto))
        };
        Grid.SetRow(statusGrid, 0);
        statusGrid.Children.Add(new Border { Content = new StatusBar() });

        OpenRightFlyoutBtn = new Button
        {
            HorizontalOptions = LayoutOptions.End,
            Background = Brush.Transparent,
            TextColor = Colors.Cyan,
            FontSize = 20,
            Padding = new Thickness(-5),
            Text = "<->"
        };
        Grid.SetColumn(OpenRightFlyoutBtn, 4);
        OpenRightFlyoutBtn.Clicked += OpenRightFlyoutBtn_Clicked;
        statusGrid.Children.Add(OpenRightFlyoutBtn);
        pageGrid.Children.Add(statusGrid);

        // Search and toolbar row
        var toolbarGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(6, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)),
            Margin = new Thickness(5)
        };

        var searchBar = new SearchBar { Placeholder = "Enter your search query then press enter." };
        Grid.SetColumn(searchBar, 0);
        searchBar.SetBinding(SearchBar.SearchCommandProperty, "PerformSearchCommand");
        searchBar.SetBinding(SearchBar.TextProperty, "SearchText");
        toolbarGrid.Children.Add(searchBar);

        toolbarGrid.Children.Add(CreateToolbarButton("Create", 1, "➕", "CreateAssetCommand", false));
        toolbarGrid.Children.Add(CreateToolbarButton("Upload files", 2, "⬆\uFE0F", "UploadAssetCommand", true));
        toolbarGrid.Children.Add(CreateToolbarButton("Move", 3, "↔\uFE0F", "MoveAssetCommand", true));
        toolbarGrid.Children.Add(CreateToolbarButton("Download", 4, "⬇\uFE0F", "DownloadAssetCommand", true));
        toolbarGrid.Children.Add(CreateToolbarButton("Rename/Edit", 5, "✏\uFE0F", "EditAssetCommand", true));
        toolbarGrid.Children.Add(CreateToolbarButton("Delete", 6, "🗑\uFE0F", "DeleteAssetCommand", true));

        var toolbarHost = new ContentView { Content = toolbarGrid };
        Grid.SetRow(toolbarHost, 1);
        pageGrid.Children.Add(toolbarHost);

        // Assets grid
        var assetsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical);
        assetsLayout.SetBinding(GridItemsLayout.SpanProperty, "AssetsGridSpan");

        AssetsCollectionView = new CollectionView
        {
            ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
            ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset
        };
        AssetsCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "CurrentAssetsPage");
        AssetsCollectionView.SelectionMode = SelectionMode.None;
        AssetsCollectionView.SizeChanged += AssetsCollectionView_SizeChanged;
        AssetsCollectionView.ItemsLayout = assetsLayout;
        AssetsCollectionView.ItemTemplate = new DataTemplate(typeof(AssetTile));

        var assetsBorder = new Border
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            Content = AssetsCollectionView
        };
        Grid.SetRow(assetsBorder, 2);
        pageGrid.Children.Add(assetsBorder);

        // Right side panel
        RightFlyout = new ContentView
        {
            BackgroundColor = Color.FromArgb("#404040"),
            WidthRequest = 350,
            IsVisible = true,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Fill,
            TranslationX = 0
        };
        Grid.SetRow(RightFlyout, 2);

        var flyoutGrid = new Grid
        {
            WidthRequest = 350,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(new GridLength(30)),
                new RowDefinition(GridLength.Star)),
            IsClippedToBounds = true
        };

        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star))
        };
        Grid.SetRow(headerGrid, 0);
        var headerLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        headerLabel.SetBinding(Label.TextProperty, "RightPanelHeaderText");
        headerLabel.SetDynamicResource(Label.TextColorProperty, "Secondary");
        headerGrid.Children.Add(headerLabel);
        flyoutGrid.Children.Add(headerGrid);

        RPTabContainer = new Grid { Margin = new Thickness(5) };
        Grid.SetRow(RPTabContainer, 1);

        // Tab 1: nothing selected
        var emptyLayout = new VerticalStackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        emptyLayout.Children.Add(new Label
        {
            Text = "Nothing here to view.",
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        });
        RPTab1 = new Border { IsVisible = true, Content = emptyLayout };
        RPTabContainer.Children.Add(RPTab1);

        // Tab 2: asset details
        var detailsGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };
        detailsGrid.SetBinding(BindableObject.BindingContextProperty, "SelectedAsset");
        detailsGrid.Children.Add(CreateDetailLabel(0, "AssetId", "ID: {0}"));
        detailsGrid.Children.Add(CreateDetailLabel(1, "AssetName", "Name: {0}"));
        detailsGrid.Children.Add(CreateDetailLabel(2, "AssetPath", "Path: {0}"));
        detailsGrid.Children.Add(CreateDetailLabel(3, "AssetType", "Type: {0}"));
        detailsGrid.Children.Add(CreateDetailLabel(4, "ContentType", "ContentType: {0}"));

        var thumbnail = new SmartAssetImage();
        Grid.SetRow(thumbnail, 5);
        thumbnail.SetBinding(Image.SourceProperty, "ThumbnailUri");
        detailsGrid.Children.Add(thumbnail);

        RPTab2 = new Border { IsVisible = false, Content = detailsGrid };
        RPTabContainer.Children.Add(RPTab2);

        // Tab 3: create asset
        var createGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };

        var assetNameEntry = new Entry { Placeholder = "Asset Name", Margin = new Thickness(0, 5) };
        Grid.SetRow(assetNameEntry, 1);
        assetNameEntry.SetBinding(Entry.TextProperty, "NameOfAssetToCreateText");
        createGrid.Children.Add(assetNameEntry);

        var assetTypePicker = new Picker();
        Grid.SetRow(assetTypePicker, 2);
        assetTypePicker.SetBinding(Picker.ItemsSourceProperty, "SelectableAssetTypes");
        assetTypePicker.SelectedIndex = 0;
        assetTypePicker.Title = "Choose the asset type";
        assetTypePicker.Margin = new Thickness(0, 5);
        createGrid.Children.Add(assetTypePicker);

        var createButton = new Button { Text = "Create", Margin = new Thickness(0, 5) };
        Grid.SetRow(createButton, 3);
        createButton.SetBinding(Button.CommandProperty, "CreateDesiredAssetBtnCommand");
        createGrid.Children.Add(createButton);

        var tipLabel = new Label
        {
            Text = "Tip: You can upload any type of files using the upload button.",
            Margin = new Thickness(0, 5),
            VerticalOptions = LayoutOptions.End
        };
        Grid.SetRow(tipLabel, 5);
        createGrid.Children.Add(tipLabel);

        RPTab3 = new Border { IsVisible = false, Content = createGrid };
        RPTabContainer.Children.Add(RPTab3);

        // Tab 4: upload picked files
        var uploadGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(new GridLength(50)),
                new RowDefinition(GridLength.Star)),
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star))
        };

        var selectedFilesLabel = new Label { Text = "Selected Files:", Margin = new Thickness(0, 5) };
        Grid.SetRow(selectedFilesLabel, 0);
        Grid.SetColumn(selectedFilesLabel, 0);
        uploadGrid.Children.Add(selectedFilesLabel);

        var pickLabel = new Label
        {
            Text = "Pick",
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(5),
            TextColor = Colors.Lime
        };
        Grid.SetRow(pickLabel, 0);
        Grid.SetColumn(pickLabel, 1);
        PickFileTGR = new TapGestureRecognizer();
        PickFileTGR.SetBinding(TapGestureRecognizer.CommandProperty, "PickFileCommand");
        pickLabel.GestureRecognizers.Add(PickFileTGR);
        uploadGrid.Children.Add(pickLabel);

        var uploadLabel = new Label
        {
            Text = "Upload",
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(5)
        };
        Grid.SetRow(uploadLabel, 0);
        Grid.SetColumn(uploadLabel, 2);
        uploadLabel.SetBinding(Label.TextColorProperty, "UploadMenuUploadButtonTextColor");
        UploadFileTGR = new TapGestureRecognizer();
        UploadFileTGR.SetBinding(TapGestureRecognizer.CommandProperty, "UploadPickedFilesCommand");
        uploadLabel.GestureRecognizers.Add(UploadFileTGR);
        uploadGrid.Children.Add(uploadLabel);

        var pickedFilesView = new CollectionView();
        Grid.SetRow(pickedFilesView, 1);
        Grid.SetColumnSpan(pickedFilesView, 3);
        pickedFilesView.SetBinding(ItemsView.ItemsSourceProperty, "PickedFiles");
        pickedFilesView.ItemTemplate = new DataTemplate(new PickedFileTemplate().LoadDataTemplate);
        uploadGrid.Children.Add(pickedFilesView);

        RPTab4 = new Border { IsVisible = false, Content = uploadGrid };
        RPTabContainer.Children.Add(RPTab4);

        // Tabs 5 to 8
        RPTab5 = new Border { IsVisible = false };
        RPTabContainer.Children.Add(RPTab5);
        RPTab6 = new Border { IsVisible = false };
        RPTabContainer.Children.Add(RPTab6);
        RPTab7 = new Border { IsVisible = false };
        RPTabContainer.Children.Add(RPTab7);
        RPTab8 = new Border { IsVisible = false };
        RPTabContainer.Children.Add(RPTab8);

        flyoutGrid.Children.Add(RPTabContainer);
        RightFlyout.Content = flyoutGrid;
        pageGrid.Children.Add(RightFlyout);

        Content = pageGrid;

        Button CreateToolbarButton(string toolTip, int column, string text, string commandPath, bool usePrimaryColor)
        {
            var button = new Button
            {
                Text = text,
                Padding = new Thickness(-10),
                FontSize = 40,
                Background = Brush.Transparent
            };
            ToolTipProperties.SetText(button, toolTip);
            Grid.SetColumn(button, column);
            if (usePrimaryColor)
            {
                button.SetDynamicResource(Button.TextColorProperty, "Primary");
            }
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }

        Label CreateDetailLabel(int row, string path, string stringFormat)
        {
            var label = new Label();
            Grid.SetRow(label, row);
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
            return label;
        }
    }

    /// <summary>
    /// BindingContext must be a Project_AssetExplorerPageViewModel, because the as-cast result is
    /// used directly. For example, a width of 1500 sets the span to 2 and returns 2.
    /// </summary>
    private int CheckScreenSize()
    {
        if (Width < 700)
        {
            (BindingContext as Project_AssetExplorerPageViewModel).AssetsGridSpan = 1;
            return 1;
        }
        else if (Width <= 2000)
        {
            (BindingContext as Project_AssetExplorerPageViewModel).AssetsGridSpan = 2;
            return 2;
        }
        else if (Width <= 2999)
        {
            if (!gridSwitchFor9)
            {
                (BindingContext as Project_AssetExplorerPageViewModel).AssetsGridSpan = 3;
                return 3;
            }
            else
            {
                (BindingContext as Project_AssetExplorerPageViewModel).AssetsGridSpan = 3;
                return 3;
            }
        }
        else
        {
            (BindingContext as Project_AssetExplorerPageViewModel).AssetsGridSpan = 4;
            return 4;
        }

    }
}
