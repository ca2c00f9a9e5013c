/*
 * Checks ImageHelpers.FitBox: 1920x1080 into 400x400 or 400x0 gives 400x225, 1x10000 gives 1x100,
 * and a 0x0 box throws.
 */
using ProjectStoryBinMaker.Helpers;

namespace ProjectStoryBinMaker.Tests;

public class ImageRulesTests
{
    [Fact]
    public void FitBox_keeps_the_aspect_ratio_and_derives_a_missing_side()
    {
        Assert.Equal((400, 225), ImageHelpers.FitBox(1920, 1080, 400, 400));
        Assert.Equal((400, 225), ImageHelpers.FitBox(1920, 1080, 400, 0));
        Assert.Equal((1, 100), ImageHelpers.FitBox(1, 10000, 100, 100));
        Assert.Throws<ArgumentException>(() => ImageHelpers.FitBox(10, 10, 0, 0));
    }
}
