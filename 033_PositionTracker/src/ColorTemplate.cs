/*
 * Supplies named color palettes built from the Xceed WPF Toolkit's ColorItem type, each item
 * pairing a WPF Color with a display name. Two static methods each build and return a fresh
 * ObservableCollection of these items. GetAvailableColorList yields a full palette of grays plus
 * light and dark tints in a fixed hue order. GetStandardColorList yields only the ten base hues.
 * The methods share no state and need no call order, since every call allocates its own collection
 * and items.
 */
using System.Windows.Media;
using System.Collections.ObjectModel;
using Xceed.Wpf.Toolkit;

namespace PositionTracker
{
    /// <summary>
    /// Template color list
    /// </summary>
    public class ColorTemplate
    {
        /// <summary>
        /// 색상 리스트 : Available Color List
        /// </summary>
        public static ObservableCollection<ColorItem> GetAvailableColorList()
        {
            // Builds 80 entries in eight runs of ten. The first run is grays from Black to White.
            // Each later run repeats one hue order: Plum, Red, Marigold, Yellow, Green, Cyan,
            // SteelBlue, Blue, Violet, Magenta. Those runs go from the base hues through Light3,
            // Light2 and Light1 to Dark1, Dark2 and Dark3. An entry's index is therefore run times
            // ten plus hue position. For example, LightGreen2 sits in run 3 at hue 4, so it has
            // index 34. Keep runs whole and in order if anything depends on these positions.
            ObservableCollection<ColorItem> colorList = new ObservableCollection<ColorItem>()
            {
                new ColorItem(Colors.Black, "Black"),
                new ColorItem(Color.FromRgb(98,91,97), "IronGray"),
                new ColorItem(Colors.DimGray, "DimGray"),
                new ColorItem(Colors.Gray, "Gray"),
                new ColorItem(Colors.DarkGray, "DarkGray"),
                new ColorItem(Colors.Silver, "Silver"),
                new ColorItem(Colors.LightGray, "LightGray"),
                new ColorItem(Colors.Gainsboro, "Gainsboro"),
                new ColorItem(Colors.WhiteSmoke, "WhiteSmoke"),
                new ColorItem(Colors.White, "White"),

                new ColorItem(Color.FromRgb(153,0,0), "DarkPlum"),
                new ColorItem(Colors.Red, "Red"),
                new ColorItem(Color.FromRgb(255,153,0), "Marigold"),
                new ColorItem(Colors.Yellow, "Yellow"),
                new ColorItem(Colors.Green, "Green"),
                new ColorItem(Color.FromRgb(0,255,255), "Cyan"),
                new ColorItem(Colors.SteelBlue, "SteelBlue"),
                new ColorItem(Colors.Blue, "Blue"),
                new ColorItem(Colors.DarkViolet, "DarkViolet"),
                new ColorItem(Colors.Magenta, "Magenta"),
                new ColorItem(Color.FromRgb(229,183,174), "LightPlum3"),
                new ColorItem(Color.FromRgb(244,205,205), "LightRed3"),
                new ColorItem(Color.FromRgb(252,230,207), "LightMarigold3"),
                new ColorItem(Color.FromRgb(255,242,204), "LightYellow3"),
                new ColorItem(Color.FromRgb(216,233,210), "LightGreen3"),
                new ColorItem(Color.FromRgb(207,223,226), "LightCyan3"),
                new ColorItem(Color.FromRgb(201,218,248), "LightSteelBlue3"),
                new ColorItem(Color.FromRgb(206,226,243), "LightBlue3"),
                new ColorItem(Color.FromRgb(217,211,233), "LightViolet3"),
                new ColorItem(Color.FromRgb(234,210,220), "LightMagenta3"),

                new ColorItem(Color.FromRgb(221,125,105), "LightPlum2"),
                new ColorItem(Color.FromRgb(234,153,153), "LightRed2"),
                new ColorItem(Color.FromRgb(249,201,154), "LightMarigold2"),
                new ColorItem(Color.FromRgb(255,230,153), "LightYellow2"),
                new ColorItem(Color.FromRgb(182,215,168), "LightGreen2"),
                new ColorItem(Color.FromRgb(161,196,201), "LightCyan2"),
                new ColorItem(Color.FromRgb(164,193,244), "LightSteelBlue2"),
                new ColorItem(Color.FromRgb(161,198,232), "LightBlue2"),
                new ColorItem(Color.FromRgb(181,168,214), "LightViolet2"),
                new ColorItem(Color.FromRgb(213,165,188), "LightMagenta2"),

                new ColorItem(Color.FromRgb(203,65,37), "LightPlum1"),
                new ColorItem(Color.FromRgb(224,103,103), "LightRed1"),
                new ColorItem(Color.FromRgb(246,178,106), "LightMarigold1"),
                new ColorItem(Color.FromRgb(255,217,102), "LightYellow1"),
                new ColorItem(Color.FromRgb(148,197,125), "LightGreen1"),
                new ColorItem(Color.FromRgb(117,163,174), "LightCyan1"),
                new ColorItem(Color.FromRgb(107,156,235), "LightSteelBlue1"),
                new ColorItem(Color.FromRgb(111,168,220), "LightBlue1"),
                new ColorItem(Color.FromRgb(143,126,196), "LightViolet1"),
                new ColorItem(Color.FromRgb(194,122,159), "LightMagenta1"),

                new ColorItem(Color.FromRgb(168,28,0), "DarkPlum1"),
                new ColorItem(Color.FromRgb(204,0,0), "DarkRed1"),
                new ColorItem(Color.FromRgb(230,146,55), "DarkMarigold1"),
                new ColorItem(Color.FromRgb(241,193,50), "DarkYellow1"),
                new ColorItem(Color.FromRgb(105,166,78), "DarkGreen1"),
                new ColorItem(Color.FromRgb(68,128,141), "DarkCyan1"),
                new ColorItem(Color.FromRgb(59,119,216), "DarkSteelBlue1"),
                new ColorItem(Color.FromRgb(61,135,199), "DarkBlue1"),
                new ColorItem(Color.FromRgb(103,78,166), "DarkViolet1"),
                new ColorItem(Color.FromRgb(168,77,122), "DarkMagenta1"),

                new ColorItem(Color.FromRgb(131,32,12), "DarkPlum2"),
                new ColorItem(Color.FromRgb(153,0,0), "DarkRed2"),
                new ColorItem(Color.FromRgb(178,95,6), "DarkMarigold2"),
                new ColorItem(Color.FromRgb(189,142,0), "DarkYellow2"),
                new ColorItem(Color.FromRgb(56,119,29), "DarkGreen2"),
                new ColorItem(Color.FromRgb(19,80,93), "DarkCyan2"),
                new ColorItem(Color.FromRgb(16,85,203), "DarkSteelBlue2"),
                new ColorItem(Color.FromRgb(11,84,147), "DarkBlue2"),
                new ColorItem(Color.FromRgb(53,28,115), "DarkViolet2"),
                new ColorItem(Color.FromRgb(116,27,71), "DarkMagenta2"),

                new ColorItem(Color.FromRgb(92,15,0), "DarkPlum3"),
                new ColorItem(Color.FromRgb(102,0,0), "DarkRed3"),
                new ColorItem(Color.FromRgb(119,63,4), "DarkMarigold3"),
                new ColorItem(Color.FromRgb(128,96,0), "DarkYellow3"),
                new ColorItem(Color.FromRgb(39,78,19), "DarkGreen3"),
                new ColorItem(Color.FromRgb(12,51,60), "DarkCyan3"),
                new ColorItem(Color.FromRgb(28,69,135), "DarkSteelBlue3"),
                new ColorItem(Color.FromRgb(7,55,100), "DarkBlue3"),
                new ColorItem(Color.FromRgb(32,18,78), "DarkViolet3"),
                new ColorItem(Color.FromRgb(75,17,48), "DarkMagenta3"),
            };
            // Returns a newly built collection, so a caller can add, remove or reorder entries
            // without affecting any other caller's copy. Because it is an ObservableCollection,
            // controls bound to it are notified of such changes.
            return (colorList);
        }
        /// <summary>
        /// 색상 리스트 : Standard Color List
        /// </summary>
        public static ObservableCollection<ColorItem> GetStandardColorList()
        {
            // Holds the same ten names, values and order as the base-hue run at indices 10 to 19
            // of the available list. Each method builds its own items, so an edit to one list does
            // not carry over to the other.
            ObservableCollection<ColorItem> colorList = new ObservableCollection<ColorItem>()
            {
                new ColorItem(Color.FromRgb(153,0,0), "DarkPlum"),
                new ColorItem(Colors.Red, "Red"),
                new ColorItem(Color.FromRgb(255,153,0), "Marigold"),
                new ColorItem(Colors.Yellow, "Yellow"),
                new ColorItem(Colors.Green, "Green"),
                new ColorItem(Color.FromRgb(0,255,255), "Cyan"),
                new ColorItem(Colors.SteelBlue, "SteelBlue"),
                new ColorItem(Colors.Blue, "Blue"),
                new ColorItem(Colors.DarkViolet, "DarkViolet"),
                new ColorItem(Colors.Magenta, "Magenta"),
            };
            // Like the available list, this is a new ten-item collection on each call and is never
            // empty. Callers own it and may change it freely.
            return (colorList);
        }
    } // class ColorTemplate
} // namespace PositionTracker
