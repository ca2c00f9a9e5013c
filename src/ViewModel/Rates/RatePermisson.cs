/*
 * Holds two settable boolean flags, Timestamp and Emotion, both false by default.
 */
namespace ProjectStoryBinMaker.ViewModel.Rates
{
    public class RatePermisson
    {
        public bool Timestamp { get; set; }
        public bool Emotion { get; set; }
    }
}
