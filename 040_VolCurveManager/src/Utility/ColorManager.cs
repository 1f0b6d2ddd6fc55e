/*
 * Keeps an indexed palette of colors. The constructor loads a fixed set of built-in colors first.
 * A lookup past the end grows the list by repeating the leading entries. The whole list can be
 * written to one comma-separated string and read back from it. SetColor and SetColorList change
 * entries in place, so when GetColor later grows the list it copies whatever the leading entries
 * hold at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
    
namespace VolCurveManager.Utility
{
    public class ColorManager
    {
        /// <summary>
        /// Number of built-in colors, fixed once the constructor finishes; GetColor uses it as the
        /// cycle length when it grows the list.
        /// </summary>
        private readonly int m_iDefaultColor;
        private List<Color> m_arrColor = new List<Color>();

        public ColorManager()
        {
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF2196f3"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFff3a00"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFff6d00"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF26c6da"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFfbc02d"));

            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF673ab7"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFaa00ff"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF4caf50"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF00bfa5"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFff5252"));

            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFf48fb1"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF82b1ff"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF902525"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF0B7BAF"));

            this.m_iDefaultColor = this.m_arrColor.Count;
        }

        /// <summary>
        /// Returns the color at iIndex, first growing the list up to that index. Example with the
        /// 14 built-ins and iIndex 16: the loop runs for i = 2, 1, 0 and appends copies of entries
        /// 0, 1 and 2, so entry 16 returned is a copy of entry 2.
        /// </summary>
        public Color GetColor(int iIndex)
        {
            if (this.m_arrColor.Count > iIndex)
            {
                return this.m_arrColor[iIndex];
            }

            // 開發色票
            for (int i = iIndex - this.m_arrColor.Count; i > -1; i--)
            {
                // Count rises by one on each pass, so the appended entries take source indexes 0,
                // 1, 2 and so on, wrapping at the built-in count.
                this.m_arrColor.Add(this.m_arrColor[(this.m_arrColor.Count) % this.m_iDefaultColor]);
            }

            return this.m_arrColor[iIndex];
        }

        /// <summary>
        /// Pads the list with Colors.Red until iIndex exists, then stores the color there. Example
        /// with 14 entries and iIndex 15: two reds are appended (indexes 14 and 15), and entry 15
        /// is then overwritten, leaving 14 red.
        /// </summary>
        public void SetColor(int iIndex, Color color)
        {
            if (this.m_arrColor.Count <= iIndex)
            {
                for (int i = (iIndex - this.m_arrColor.Count) + 1; i > 0; i--)
                {
                    this.m_arrColor.Add(Colors.Red);
                }
            }

            this.m_arrColor[iIndex] = color;
        }

        /// <summary>
        /// Writes every entry with Color.ToString, joined by commas; ColorConverter in SetColorList
        /// can parse that form back.
        /// </summary>
        public string GetColorList()
        {
            try
            {
                List<string> arrString = new List<string>();

                for (int i = 0; i < this.m_arrColor.Count; i++)
                {
                    arrString.Add(this.m_arrColor[i].ToString());
                }

                return string.Join(",", arrString);
            }
            catch (System.Exception)
            {

            }

            return "";
        }

        /// <summary>
        /// Overwrites entries by position and appends any that go past the end; the list never
        /// shrinks. If one entry fails to parse, the exception ends the loop, so the entries before
        /// it stay applied and the rest are ignored.
        /// </summary>
        public void SetColorList(string strColorList)
        {
            try
            {
                if (!string.IsNullOrEmpty(strColorList))
                {
                    string[] arrString = strColorList.Split(',');

                    for (int i = 0; i < arrString.Length; i++)
                    {
                        if (this.m_arrColor.Count > i)
                        {
                            this.m_arrColor[i] = (Color)ColorConverter.ConvertFromString(arrString[i]);
                        }
                        else
                        {
                            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString(arrString[i]));
                        }
                    }
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Uses the integer average of the R, G and B bytes. (200+200+0)/3 = 133 gives black;
        /// (128+127+127)/3 = 127 gives white.
        /// </summary>
        public Color CalculateForegroundColor(Color background)
        {
            return ((background.R + background.G + background.B) / 3) > 127 ? Colors.Black : Colors.White;
        }
    }
}
