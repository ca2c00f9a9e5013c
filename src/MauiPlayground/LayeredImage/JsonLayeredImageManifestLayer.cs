using System.Text.Json.Serialization;

namespace MauiPlayground.LayeredImage;

/// <summary>
/// One entry of a layered image manifest. Path segments are separated by "/", so a layer's parent
/// is its path without the last segment; root layers have a single segment.
/// </summary>
public class JsonLayeredImageManifestLayer
{
    [JsonPropertyName("path")]
    public string Path { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>The image file, relative to the manifest's folder; empty for a collection.</summary>
    [JsonPropertyName("fileName")]
    public string FileName { get; set; }

    /// <summary>"collection" or "image"; anything else is Other.</summary>
    [JsonPropertyName("type")]
    public string Type { get; set; }

    [JsonPropertyName("bounds")]
    public JsonLayeredImageManifestBounds Bounds { get; set; } = new();

    /// <summary>Whether the editor shows the layer; every layer starts hidden, as the editor lists it.</summary>
    [JsonIgnore]
    public bool visible { get; set; }

    [JsonIgnore]
    public bool Expanded { get; set; }

    [JsonIgnore]
    public string[] PathSegments => Path.Split('/');

    [JsonIgnore]
    public ImageManifestItemType TypeAsEnum =>
        Enum.TryParse<ImageManifestItemType>(Type, true, out var type) ? type : ImageManifestItemType.Other;
}

public class JsonLayeredImageManifestBounds
{
    [JsonPropertyName("left")]
    public int Left { get; set; }

    [JsonPropertyName("top")]
    public int Top { get; set; }

    [JsonPropertyName("width")]
    public int Width { get; set; }

    [JsonPropertyName("height")]
    public int Height { get; set; }
}

public static class JsonLayeredImageManifestLoader
{
    public static async Task<JsonLayeredImageManifest> LoadManifestAsync(string path)
    {
        await using var stream = File.OpenRead(path);
        return await System.Text.Json.JsonSerializer.DeserializeAsync<JsonLayeredImageManifest>(stream)
               ?? throw new FormatException($"Empty manifest: {path}");
    }
}
