/*
 * Slider orientation values; they start at 1, so 0 names neither.
 */
namespace PellaLor.Common.Web.Controls
{
    public enum ExSliderOrientationEnum : int
    {
        Horizontal = 1,
        Vertical = 2
    }
}
