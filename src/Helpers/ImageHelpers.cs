/*
 * Layered image compositing on a MAUI canvas. FitBox computes aspect-preserving target sizes.
 * ImageLayer pairs a decoded image with its rectangle in logical canvas space.
 * LayeredDrawableContext owns the ordered layer list and the logical canvas size.
 * LayerCompositeDrawable reads that context on each Draw call, letterboxes the logical canvas into
 * the view rectangle, and paints the layers in list order. Changes to the context appear at the
 * next redraw.
 */
using Microsoft.Maui.Graphics;

namespace ProjectStoryBinMaker.Helpers;

public static class ImageHelpers
{
    /// <summary>
    /// Returns the largest size with the source's aspect ratio that fits inside the box. For
    /// example, a 400x200 source in a 100x100 box scales by min(0.25, 0.5) = 0.25 and gives 100x50.
    /// </summary>
    public static (int w, int h) FitBox(int srcW, int srcH, int boxW, int boxH)
    {
        if (boxW <= 0 && boxH <= 0) throw new ArgumentException("box size required");
        // if one side is 0, compute from the other
        if (boxW <= 0) boxW = (int)System.Math.Round(srcW * (double)boxH / srcH);
        // With a box of 100x0 and a 400x200 source, boxH becomes round(200*100/400) = 50, so the
        // result is again 100x50.
        if (boxH <= 0) boxH = (int)System.Math.Round(srcH * (double)boxW / srcW);

        double sx = (double)boxW / srcW;
        double sy = (double)boxH / srcH;
        double s = System.Math.Min(sx, sy);

        // Clamped to at least 1 so a very thin source never collapses to a zero-pixel side.
        int w = System.Math.Max(1, (int)System.Math.Round(srcW * s));
        int h = System.Math.Max(1, (int)System.Math.Round(srcH * s));
        return (w, h);
    }
}

public readonly record struct ImageLayerBounds(int left, int top, int width, int height);

/// <summary>Cached decode + on-screen rect for one layer.</summary>
public class ImageLayer
{
    public required IImage CachedImage { get; set; }
    public ImageLayerBounds LayerBounds { get; set; }
    public bool Visible { get; set; }
    /// <summary>
    /// The drawable does not read OrderIndex; paint order comes only from the position in the
    /// context's list.
    /// </summary>
    public int OrderIndex { get; set; }
}

/// <summary>Holds layer stack + canvas size for <see cref="LayerCompositeDrawable"/>.</summary>
public sealed class LayeredDrawableContext
{
    /// <summary>
    /// List order is paint order: earlier entries are drawn first, and later ones cover them.
    /// </summary>
    private readonly List<ImageLayer> _visible = new();

    public double CanvasWidth { get; set; }
    public double CanvasHeight { get; set; }

    public IReadOnlyList<ImageLayer> VisibleLayers => _visible;

    /// <summary>Inserts <paramref name="layer"/> into the visible layers at <paramref name="index"/>.</summary>
    public void InsertVisible(int index, ImageLayer layer) => _visible.Insert(index, layer);

    /// <summary>
    /// Returns false when the layer is not in the list, leaving the list unchanged.
    /// </summary>
    public bool RemoveVisible(ImageLayer layer) => _visible.Remove(layer);

    public void ClearVisible() => _visible.Clear();
}

/// <summary>
/// Fits logical (Width×Height) space with uniform scale + offset.
/// </summary>
public sealed class LayerCompositeDrawable : IDrawable
{
    private readonly LayeredDrawableContext _context;

    public LayerCompositeDrawable(LayeredDrawableContext context) => _context = context;

    /// <summary>
    /// Every early return happens before SaveState, so the canvas state is never left saved without
    /// a matching restore.
    /// </summary>
    public void Draw(ICanvas canvas, RectF rect)
    {
        float cw = (float)_context.CanvasWidth;
        float ch = (float)_context.CanvasHeight;
        if (cw <= 0 || ch <= 0 || !float.IsFinite(cw) || !float.IsFinite(ch))
            return;

        float scaleX = rect.Width / cw;
        float scaleY = rect.Height / ch;
        if (!float.IsFinite(scaleX) || !float.IsFinite(scaleY) || scaleX <= 0f || scaleY <= 0f)
            return;

        // The smaller axis scale keeps the aspect ratio. For a 1920x1080 logical canvas in a
        // 960x720 view, the scale is min(0.5, 0.667) = 0.5, giving a 960x540 area.
        float scale = MathF.Min(scaleX, scaleY);
        if (!float.IsFinite(scale) || scale <= 0f)
            return;

        float scaledW = cw * scale;
        float scaledH = ch * scale;
        // Centers the scaled area. In the example above, offsetX is 0 and offsetY is (720-540)/2 =
        // 90, which letterboxes the image top and bottom.
        float offsetX = (rect.Width - scaledW) * 0.5f;
        float offsetY = (rect.Height - scaledH) * 0.5f;
        if (!float.IsFinite(offsetX) || !float.IsFinite(offsetY) || scaledW <= 0f || scaledH <= 0f)
            return;

        // The clip is set before the translate and scale so it is given in view coordinates. After
        // the transform, layer bounds are drawn in logical canvas units.
        canvas.SaveState();
        canvas.ClipRectangle(new RectF(offsetX, offsetY, scaledW, scaledH));
        canvas.Translate(offsetX, offsetY);
        canvas.Scale(scale, scale);

        foreach (ImageLayer layer in _context.VisibleLayers)
        {
            IImage? image = layer.CachedImage;
            ImageLayerBounds bx = layer.LayerBounds;
            if (image is null)
                continue;
            if (bx.width <= 0 || bx.height <= 0)
                continue;
            if (!float.IsFinite(bx.left) || !float.IsFinite(bx.top))
                continue;
            
            // Skip gigantic layers.
            const int maxLayerSide = 100_000;
            const float maxNativeSide = 8192f;
            if (bx.width > maxLayerSide || bx.height > maxLayerSide)
                continue;
            // Compares the decoded image's native size, not its on-canvas bounds, so a large
            // source is skipped even when it is drawn small.
            if (image.Width > maxNativeSide || image.Height > maxNativeSide)
                continue;
            
            canvas.DrawImage(image, bx.left, bx.top, bx.width, bx.height);
        }

        // Undoes the clip, translate and scale so later drawing on the same canvas is unaffected.
        canvas.RestoreState();
    }
}
