/*
 * The Falling, Rising or Both choice for channel impulses.
 */
namespace evdaro.Competition
{
    public enum ChannelTypes
    {
        Falling,
        Rising,
        Both
    }
}
