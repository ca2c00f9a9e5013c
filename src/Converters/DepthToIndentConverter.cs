/*
 * Value converters that turn a tree depth into an indent width or a left margin, and an expanded
 * flag into a chevron icon file name; each converter works one way only.
 */
namespace ProjectStoryBinMaker.Converters;

public class DepthToIndentConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => (int)value * 30; // 30 px per level
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();
}

public class DepthToMarginConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => new Thickness((int)value * 16, 0, 0, 0);
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();
}

public class BoolToChevronConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // A pattern match rather than a cast, so null or a non-bool value counts as collapsed and
        // picks the right-pointing chevron.
        bool isExpanded = value is true;
        return isExpanded ? "icon_chevron_down.png" : "icon_chevron_right.png";
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();
}
