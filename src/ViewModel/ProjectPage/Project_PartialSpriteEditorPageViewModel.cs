/*
 * Loads a layered image manifest from a folder, shows its layers as a tree whose rows are added on
 * demand, and keeps a composite preview drawable in step with which layers are visible. LoadAsync
 * must run first. It fills the path-keyed manifest, order-index and collection-children
 * dictionaries that every later handler reads, and it adds only the root rows. Property changes on
 * each tree row go through TreeViewItem_PropertyChanged. A visibility change loads or frees scaled
 * images in LayerImages and the drawable context, and an expand change inserts or removes child
 * rows in LayerCollectionItems. Row thumbnails are loaded on request through a shared byte cache.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using MauiPlayground.LayeredImage;
using ProjectStoryBinMaker.Helpers;
using ProjectStoryBinMaker.Helpers.Interfaces;
using ProjectStoryBinMaker.Services;
using ProjectStoryBinMaker.ViewModel.SpriteEditor;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ProjectStoryBinMaker.ViewModel.ProjectPage;

public partial class Project_PartialSpriteEditorPageViewModel : BaseViewModel
{

    /// <summary>
    /// Shared with PreviewImageDrawable, which draws from its canvas size and visible layer list.
    /// </summary>
    private LayeredDrawableContext _layeredDrawableContext;
    public LayerCompositeDrawable PreviewImageDrawable { get; set; }

    public ObservableCollection<ImageLayerTreeviewItem> LayerCollectionItems { get; set; } = new ObservableCollection<ImageLayerTreeviewItem>();
    /// <summary>
    /// Decoded images for layers that are currently shown, keyed by layer path; an entry's IndexOf
    /// position is used as its insert position in the drawable context.
    /// </summary>
    private OrderedDictionary<string, ImageLayer> LayerImages { get; set; } = new OrderedDictionary<string, ImageLayer>();
    /// <summary>
    /// Position of each layer path in the manifest, copied into ImageLayer.OrderIndex when the
    /// layer is loaded.
    /// </summary>
    private Dictionary<string, int> LayerManifestOrderIndexDictionary { get; set; } = new Dictionary<string, int>();
    private OrderedDictionary<string, JsonLayeredImageManifestLayer> LayerManifestDictionary { get; set; } = new OrderedDictionary<string, JsonLayeredImageManifestLayer>();
    /// <summary>
    /// Direct child paths of each collection path, filled by LoadAsync.
    /// </summary>
    private Dictionary<string, HashSet<string>> LayerManifestCollectionsDictionary { get; set; } = new Dictionary<string, HashSet<string>>();

    /// <summary>
    /// Upper limits on the decoded size of each preview layer; smaller layers load at their own
    /// bounds.
    /// </summary>
    public int PreviewImageWidth { get; set; } = 800;
    public int PreviewImageHeight { get; set; } = 600;


    [ObservableProperty]
    private int loadingProgressMax;
    [ObservableProperty]
    private int loadingProgressCurrent;
    [ObservableProperty]
    private string loadingTitle;

    ThumbCache _thumbCache;
    IScaledImageLoader _imageLoader;

    string manifestFolder = @"C:\Users\user\Desktop\LayeredExport";
    /// <summary>
    /// The view sets this to redraw the preview; the empty default makes earlier calls harmless.
    /// </summary>
    public Action InvalidatePreview { get; set; } = () => { };

    /// <summary>
    /// One token source per layer path, replaced each time that path starts a new load.
    /// </summary>
    private Dictionary<string, CancellationTokenSource> _imageLoadingCts = new Dictionary<string, CancellationTokenSource>();

    public Project_PartialSpriteEditorPageViewModel(ThumbCache thumbCache, IScaledImageLoader imageLoader)
    {
        _layeredDrawableContext = new LayeredDrawableContext();
        _thumbCache = thumbCache;
        _imageLoader = imageLoader;
        PreviewImageDrawable = new LayerCompositeDrawable(_layeredDrawableContext);
    }

    /// <summary>
    /// Joins the key to manifestFolder and returns cached bytes when present; otherwise it loads a
    /// 64x64 thumbnail, caches its bytes for ten minutes and returns them. It returns null when the
    /// file does not exist. Each factory wraps the same bytes in a new MemoryStream, so the source
    /// can be read more than once.
    /// </summary>
    private async Task<ImageSource?> thumbnailLoader(string imageKey, CancellationToken ct)
    {

        byte[] imagebytes;

        imageKey = Path.Join(manifestFolder, imageKey);

        if (_thumbCache.TryGet(imageKey, out imagebytes))
        {
            return ImageSource.FromStream(() => new MemoryStream(imagebytes));
        }
        if (File.Exists(imageKey))
        {
            using var linkedCTS = CancellationTokenSource.CreateLinkedTokenSource(ct);
            await using var stream = await _imageLoader.LoadThumbnailAsStreamAsync(imageKey, 64, 64, linkedCTS.Token);
            // A MemoryStream is turned straight into an array; any other stream is first copied
            // into one.
            if (stream is MemoryStream ms)
            {
                var data = ms.ToArray();
                _thumbCache.Set(imageKey, data, TimeSpan.FromMinutes(10));
                return ImageSource.FromStream(() => new MemoryStream(data));
            }
            else
            {
                var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream, ct);
                var data = memoryStream.ToArray();
                _thumbCache.Set(imageKey, data, TimeSpan.FromMinutes(10));
                return ImageSource.FromStream(() => new MemoryStream(data));
            }
        }

        return null;
    }

    public async Task LoadAsync()
    {
        IsBusy = true;
        var manifest = await JsonLayeredImageManifestLoader.LoadManifestAsync(Path.Join(manifestFolder, "manifest.json"));
        var LayerCountCounter = 0;

        _layeredDrawableContext.CanvasWidth = manifest.CanvasWidth;
        _layeredDrawableContext.CanvasHeight = manifest.CanvasHeight;

        LoadingTitle = "Loading layers...";
        LoadingProgressMax = manifest.Layers.Count;


        foreach (var layer in manifest.Layers)
        {
            // Add throws on a repeated path, so every manifest path must be unique; the third
            // layer listed gets order index 2.
            LayerManifestDictionary.Add(layer.Path, layer);
            LayerManifestOrderIndexDictionary.Add(layer.Path, LayerCountCounter++);
            LoadingProgressCurrent++;
        }

        LoadingTitle = "Sorting and indexing layers...";

        LoadingProgressCurrent = 0;
        LoadingProgressMax = manifest.Layers.Count;
        LoadingProgressCurrent = 0;

        // A layer belongs to the collection whose path equals its segments without the last one,
        // joined by "/". For example, "a/b/c" is listed under "a/b". Every layer is scanned again
        // for each collection.
        foreach (var item in manifest.Layers.Where(x => x.TypeAsEnum == ImageManifestItemType.Collection))
        {
            LayerManifestCollectionsDictionary.TryAdd(item.Path, new HashSet<string>());

            foreach (var layer in manifest.Layers.Where(x => string.Join("/", x.PathSegments[..^1]) == item.Path))
            {
                LayerManifestCollectionsDictionary[item.Path].Add(layer.Path);
                LoadingProgressCurrent++;
            }
        }


        LoadingTitle = "Loading root layers...";
        LoadingProgressCurrent = 0;
        // Only single-segment paths are roots; deeper rows are added later by ToggleExpand.
        LoadingProgressMax = manifest.Layers.Where(x => x.PathSegments.Length == 1).Count();

        LoadingProgressCurrent = 0;
        foreach (var layer in manifest.Layers)
        {
            if (layer.PathSegments.Length == 1)
            {
                // Roots start hidden and collapsed, so no image loads until the user shows a
                // layer. The handler is attached only after these values are set, so they raise no
                // toggles.
                var item = new ImageLayerTreeviewItem(thumbnailLoader) { Depth = 0, DisplayName = layer.Name, ImageKey = layer.FileName, IsExpanded = false, LayerVisible = false, Path = layer.Path, ParentPath = string.Empty};
                item.Type = layer.TypeAsEnum == ImageManifestItemType.Collection ? ImageLayerTreeviewItemType.Group : ImageLayerTreeviewItemType.Image;

                item.PropertyChanged += TreeViewItem_PropertyChanged;

                LayerCollectionItems.Add(item);
                LoadingProgressCurrent++;
            }
        }

        IsBusy = false;
    }
    private void TreeViewItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(ImageLayerTreeviewItem.LayerVisible):
                ToggleVisibility(sender as ImageLayerTreeviewItem);
                break;
            case nameof(ImageLayerTreeviewItem.IsExpanded):
                ToggleExpand(sender as ImageLayerTreeviewItem);
                break;


        }
    }

    /// <summary>
    /// Walks up from the parent of path and returns false if any ancestor in the manifest is
    /// hidden; the layer's own flag is not checked. A path whose parent is not in the manifest,
    /// such as a root, counts as visible. For example, "a/b/c" passes only when "a/b" and "a" are
    /// both visible.
    /// </summary>
    private bool AreAllParentsVisible(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return true;
        }
        var parentPath = string.Join("/", LayerManifestDictionary[path].PathSegments[..^1]);
        return (LayerManifestDictionary.ContainsKey(parentPath)) ? LayerManifestDictionary[parentPath].visible && AreAllParentsVisible(parentPath) : true;
    }

    /// <summary>
    /// Stores the row's flag in the manifest and does nothing more while an ancestor is hidden.
    /// Otherwise it walks every image under the item, frees those that should not show and loads
    /// those newly shown, then inserts the new layers and redraws once.
    /// </summary>
    private async void ToggleVisibility(ImageLayerTreeviewItem item)
    {
        IsBusy = true;
        bool collectionvisibleitemsmodified = false;
        LayerManifestDictionary[item.Path].visible = item.LayerVisible;
        if (AreAllParentsVisible(item.Path)) 
        {   
            var itemsToProcess = GetAllChildrenInsideCollection(item.Path).ToList();
            List<string> newvisibleitems = new List<string>();
            foreach (var layerPath in itemsToProcess)
            {
                var loadlayer = LayerManifestDictionary[layerPath];
                // Hiding the toggled item removes every descendant, even those whose own flag is
                // still set; showing it loads only descendants that are flagged visible.
                if (!loadlayer.visible || !item.LayerVisible) // Free resources of items that have been hidden
                {
                    if (LayerImages.ContainsKey(layerPath))
                    {
                        _layeredDrawableContext.RemoveVisible(LayerImages[layerPath]);
                        LayerImages.Remove(layerPath, out ImageLayer layerresources);
                        layerresources?.CachedImage?.Dispose();
                        collectionvisibleitemsmodified = true;
                    }

                }
                else if (!LayerImages.ContainsKey(layerPath)) // Load items that are new to display
                {
                    // Replaces any earlier token source stored for this path.
                    _imageLoadingCts[layerPath] = new CancellationTokenSource();
                    // The decoded size is capped at the preview size. Bounds of 1200x400 with an
                    // 800x600 preview load at 800x400.
                    var cachedImage = await _imageLoader.LoadAsync(Path.Join(manifestFolder, loadlayer.FileName),Math.Min(PreviewImageWidth, loadlayer.Bounds.Width), Math.Min(PreviewImageHeight, loadlayer.Bounds.Height), _imageLoadingCts[layerPath].Token);
                    // A toggle made while the image loaded may have hidden the layer or loaded it
                    // already.
                    if (!loadlayer.visible || !AreAllParentsVisible(layerPath) || LayerImages.ContainsKey(layerPath))
                    {
                        cachedImage?.Dispose();
                        continue;
                    }
                    LayerImages.Add(layerPath, new ImageLayer()
                    {
                        CachedImage = cachedImage,
                        LayerBounds = new ImageLayerBounds(loadlayer.Bounds.Left, loadlayer.Bounds.Top, loadlayer.Bounds.Width, loadlayer.Bounds.Height),
                        Visible = true,
                        OrderIndex = LayerManifestOrderIndexDictionary[layerPath]
                    });
                    collectionvisibleitemsmodified = true;
                    newvisibleitems.Add(layerPath);
                }
            }
            if (collectionvisibleitemsmodified)
            {
                // Insertion happens after all loads have finished, so the drawable sees every new
                // layer at once, at its position in LayerImages; layers that another toggle still
                // loads are not drawn yet, so the position is capped at the drawn count.
                foreach (var itempath in newvisibleitems.Where(LayerImages.ContainsKey))
                {
                    _layeredDrawableContext.InsertVisible(Math.Min(LayerImages.IndexOf(itempath), _layeredDrawableContext.VisibleLayers.Count), LayerImages[itempath]);
                }
                InvalidatePreview();
            }
        }
        
        IsBusy = false;
    }

    /// <summary>
    /// Yields image paths depth-first: an image yields itself and a collection recurses into its
    /// children. Any other type throws. Nothing runs until the result is enumerated, here by ToList
    /// in ToggleVisibility.
    /// </summary>
    private IEnumerable<string> GetAllChildrenInsideCollection(string collectionPath)
    {
        if (LayerManifestDictionary[collectionPath].TypeAsEnum == ImageManifestItemType.Image)
        {
            yield return LayerManifestDictionary[collectionPath].Path;
        }
        else if (LayerManifestDictionary[collectionPath].TypeAsEnum == ImageManifestItemType.Collection)
        {
            foreach (var subItem in LayerManifestCollectionsDictionary[collectionPath])
            {
                foreach (var subSubItem in GetAllChildrenInsideCollection(subItem))
                {
                    yield return subSubItem;
                }
            }
        }
        else
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Group rows only. It records the expanded state in the manifest so the state survives
    /// collapsing the parent.
    /// </summary>
    private void ToggleExpand(ImageLayerTreeviewItem item)
    {
        if (item.IsNotGroup)
        {
            return;
        }

        LayerManifestDictionary[item.Path].Expanded = item.IsExpanded;

        if (item.IsExpanded) // Expand item
        {
            // Rows for this group are already present, so inserting them again would duplicate
            // them.
            if (LayerCollectionItems.Where(x => x.ParentPath == item.Path).Any())
            {
                return;
            }
            int index = LayerCollectionItems.IndexOf(item);
            List<ImageLayerTreeviewItem> newitems = new List<ImageLayerTreeviewItem>();

            foreach (var subitem in LayerManifestCollectionsDictionary[item.Path])
            {
                // Child rows go directly below the parent in the set's enumeration order, one
                // position further each time.
                index++;
                var layer = LayerManifestDictionary[subitem];
                
                
                var treeviewitem = new ImageLayerTreeviewItem(thumbnailLoader) { Depth = item.Depth + 1, DisplayName = layer.Name, Path = layer.Path, ParentPath = item.Path, ImageKey = layer.FileName, IsExpanded = layer.Expanded, LayerVisible = layer.visible };
                treeviewitem.Type = layer.TypeAsEnum == ImageManifestItemType.Collection ? ImageLayerTreeviewItemType.Group : ImageLayerTreeviewItemType.Image;

                treeviewitem.PropertyChanged += TreeViewItem_PropertyChanged;

                LayerCollectionItems.Insert(index, treeviewitem);

                newitems.Add(treeviewitem);
            }

            // Children remembered as expanded are expanded again after all siblings are inserted,
            // so their own rows land directly beneath them.
            foreach (var newitem in newitems)
            {
                if (newitem.IsExpanded)
                {
                    ToggleExpand(newitem);
                }
            }
        }
        else // Collapse item with children
        {
            // The snapshot is needed because rows are removed from the collection while the loop
            // runs.
            foreach (var sitem in LayerCollectionItems.Where(x => x.ParentPath == item.Path).ToList())
            {
                if (sitem.IsExpanded)
                {
                    sitem.IsExpanded = false; // Collapse its children now, but remember it as expanded for the next time the parent is opened
                    LayerManifestDictionary[sitem.Path].Expanded = true;
                }

                LayerCollectionItems.Remove(sitem);
            }
        }
    }
}
