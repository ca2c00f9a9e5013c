namespace ProjectStoryBinMaker.Utils;

public static class Helpers
{
    /// <summary>
    /// Appends the values to the path as a URL-encoded query string: ("/a", [("x", "1 2")]) gives
    /// "/a?x=1%202".
    /// </summary>
    public static string BuildUrl(string path, (string name, string value)[] parameters)
    {
        if (parameters.Length == 0) return path;
        return path + "?" + string.Join("&", parameters.Select(p => $"{Uri.EscapeDataString(p.name)}={Uri.EscapeDataString(p.value)}"));
    }
}
