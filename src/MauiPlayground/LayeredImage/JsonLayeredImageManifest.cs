/*
 * Maps a layered-image JSON manifest: canvas height and width, plus its layers under the lowercase
 * key "layers".
 */
using System.Text.Json.Serialization;

namespace MauiPlayground.LayeredImage;

public class JsonLayeredImageManifest
{
    [JsonPropertyName("CanvasHeight")]
    public int CanvasHeight {get; set;}

    [JsonPropertyName("CanvasWidth")]
    public int CanvasWidth {get; set;}

    [JsonPropertyName("layers")]
    public List<JsonLayeredImageManifestLayer> Layers {get; set;}
}
