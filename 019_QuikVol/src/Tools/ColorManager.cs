/*
 * Each ColorManager keeps its own position in one palette shared by all instances, so separate
 * managers hand out the same sequence independently of each other.
 */
using System.Windows.Media;

namespace QuikVol.Tools
{
    /// <summary>
    /// Hands out series colours in turn, starting over after the last.
    /// </summary>
    public class ColorManager
    {
        private static readonly Color[] _Colors =
        {
            Color.FromRgb(0x1A, 0xA9, 0xFF), Color.FromRgb(0xF2, 0x65, 0x62), Color.FromRgb(0x25, 0xAF, 0xA2),
            Color.FromRgb(0xFF, 0xC1, 0x07), Color.FromRgb(0xAB, 0x47, 0xBC), Color.FromRgb(0x8B, 0xC3, 0x4A),
            Color.FromRgb(0xFF, 0x70, 0x43), Color.FromRgb(0x26, 0xC6, 0xDA), Color.FromRgb(0xEC, 0x40, 0x7A),
            Color.FromRgb(0xBD, 0xBD, 0xBD)
        };

        /// <summary>
        /// Starts at 0, so the first call on a new instance returns the palette's first entry.
        /// </summary>
        private int _Next;

        public Color GetNextColor()
        {
            Color color = _Colors[_Next];
            // The modulo wraps the index: after the tenth colour (index 9), (9 + 1) % 10 gives 0.
            _Next = (_Next + 1) % _Colors.Length;
            return color;
        }
    }
}
