/*
 * Converts cursor positions between the PC screen and a neighboring device for a given edge.
 * AdjustOnDevice sets one axis to int.MaxValue or int.MinValue and keeps the passed offset on the
 * other. AdjustOnPc places the cursor on the side of the neighbor's ScreenRectangle that faces the
 * edge, with the free coordinate clamped into that rectangle. ScreenRectangle is read at each
 * call, so the results follow the latest window placement.
 */
using Brimerix.UiCommon;
using System.Drawing;

namespace Brimerix.WebPhoneClient.Input
{
    public class CursorAdjuster
    {
        private readonly INeighboringScreen _screen;

        public CursorAdjuster(INeighboringScreen screen)
        {
            _screen = screen;
        }

        /// <summary>
        /// Right gives (MaxValue, diff), Left gives (MinValue, diff), Bottom gives (diff,
        /// MaxValue), and Top or any other value gives (diff, MinValue). For example, Right with
        /// diff 300 gives (2147483647, 300).
        /// </summary>
        public Point AdjustOnDevice(DeviceLayout.Edge edge, int diff)
        {
            Point pt;
            switch (edge)
            {
                case DeviceLayout.Edge.Right:
                    pt = new Point(int.MaxValue, diff);
                    break;
                case DeviceLayout.Edge.Left:
                    pt = new Point(int.MinValue, diff);
                    break;
                case DeviceLayout.Edge.Bottom:
                    pt = new Point(diff, int.MaxValue);
                    break;
                default:
                    pt = new Point(diff, int.MinValue);
                    break;
            }
            return pt;
        }

        /// <summary>
        /// Left maps to the rectangle's Right and Right maps to its Left, and likewise for Top and
        /// Bottom. For example, with ScreenRectangle (1910,0,10,1080), Left and coordinate 1200
        /// give 1080 after clamping, so the result is (1920,1080); Rectangle.Right and Bottom are
        /// X+Width and Y+Height.
        /// </summary>
        public Point AdjustOnPc(DeviceLayout.Edge edge, int coordinate)
        {
            var normalizedCoordinate = NormalizeCoordinate(edge, coordinate);
            Logger.Log($"Coordinate {coordinate} normalized to {normalizedCoordinate} according to {_screen.ScreenRectangle}");

            switch (edge)
            {
                case DeviceLayout.Edge.Left:
                    return new Point(_screen.ScreenRectangle.Right, normalizedCoordinate);
                case DeviceLayout.Edge.Right:
                    return new Point(_screen.ScreenRectangle.Left, normalizedCoordinate);
                case DeviceLayout.Edge.Top:
                    return new Point(normalizedCoordinate, _screen.ScreenRectangle.Bottom);
                default:
                    return new Point(normalizedCoordinate, _screen.ScreenRectangle.Top);
            }
        }

        /// <summary>
        /// Top and Bottom clamp to the range [Left, Right], and Left and Right clamp to the range
        /// [Top, Bottom], both inclusive. Values inside the range pass through unchanged. For
        /// example, with Left=0 and Right=1920, -50 becomes 0 and 2500 becomes 1920.
        /// </summary>
        private int NormalizeCoordinate(DeviceLayout.Edge edge, int coordinate)
        {
            switch (edge)
            {
                case DeviceLayout.Edge.Top:
                case DeviceLayout.Edge.Bottom:
                {
                    if (coordinate > _screen.ScreenRectangle.Right)
                    {
                        return _screen.ScreenRectangle.Right;
                    }
                    else if (coordinate < _screen.ScreenRectangle.Left)
                    {
                        return _screen.ScreenRectangle.Left;
                    }
                    break;
                }
                case DeviceLayout.Edge.Left:
                case DeviceLayout.Edge.Right:
                {
                    if (coordinate > _screen.ScreenRectangle.Bottom)
                    {
                        return _screen.ScreenRectangle.Bottom;
                    }
                    else if (coordinate < _screen.ScreenRectangle.Top)
                    {
                        return _screen.ScreenRectangle.Top;
                    }
                    break;
                }
            }
            return coordinate;
        }
    }
}
