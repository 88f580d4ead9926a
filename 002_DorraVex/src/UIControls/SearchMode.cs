/*
 * Declares the two search modes, Instant and Delayed.
 */
namespace DorraVex.UIControls
{
    public enum SearchMode { Instant, Delayed };
}
