/*
 * Holds the line color palette, indexed by line: fourteen built-in colors that grow on demand, can
 * be overridden per index and round-trip through a comma-separated string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace OptionSkew
{
    public class ColorManager
    {
        private List<Color> m_arrColor = new List<Color>();
        /// <summary>
        /// Size of the built-in palette (14); GetColor cycles over that many entries when it
        /// extends the list.
        /// </summary>
        private readonly int m_iDefaultColor;

        public ColorManager()
        {
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF2196f3"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFff3a00"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFff6d00"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF26c6da"));//Cyan400
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFfbc02d"));//Yellow700
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF673ab7"));//DeepPurple500
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFaa00ff"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF4caf50"));//Green500
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF00bfa5"));//TealA700
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFff5252"));//RedA200
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFf48fb1"));//Pink200
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF82b1ff"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF902525"));
            m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF0B7BAF"));
            m_iDefaultColor = m_arrColor.Count;
        }

        public Color GetColor(int iIndex)
        {
            if (m_arrColor.Count > iIndex)
            {
                return m_arrColor[iIndex];
            }

            // Past the end, the list grows up to iIndex by copying entries in a cycle of
            // m_iDefaultColor. Example: 14 entries and iIndex 15 add a copy of entry 0 and then of
            // entry 1, so index 15 returns the current color at index 1.
            for (int i = iIndex - m_arrColor.Count; i > -1; i--)
            {
                m_arrColor.Add(m_arrColor[m_arrColor.Count % m_iDefaultColor]);
            }
            return m_arrColor[iIndex];
        }

        public void SetColor(int iIndex, Color color)
        {
            // Gaps up to iIndex are filled with red. Example: 14 entries and iIndex 16 add three
            // reds, and then index 16 is replaced.
            if (m_arrColor.Count <= iIndex)
            {
                for (int i = iIndex - m_arrColor.Count + 1; i > 0; i--)
                {
                    m_arrColor.Add(Colors.Red);
                }
            }

            m_arrColor[iIndex] = color;
        }

        /// <summary>
        /// Each color is written in WPF's #AARRGGBB text form and joined by commas; SetColorList
        /// reads that form back.
        /// </summary>
        public string GetColorList()
        {
            try
            {
                List<string> arrColorList = new List<string>();
                for (int i = 0; i < m_arrColor.Count; ++i)
                {
                    arrColorList.Add(m_arrColor[i].ToString());
                }

                return string.Join(",", arrColorList);
            }
            catch (Exception) { }

            return "";
        }

        /// <summary>
        /// Entries are overwritten or appended in order, and entries past the string's length stay
        /// as they are. A value that fails to convert stops the loop, keeping the colors already
        /// changed.
        /// </summary>
        public void SetColorList(string strColorList)
        {
            try
            {
                if (!string.IsNullOrEmpty(strColorList))
                {
                    string[] arrColorList = strColorList.Split(',');

                    for (int i = 0; i < arrColorList.Length; ++i)
                    {
                        if (m_arrColor.Count > i)
                        {
                            m_arrColor[i] = (Color)ColorConverter.ConvertFromString(arrColorList[i]);
                        }
                        else
                        {
                            m_arrColor.Add((Color)ColorConverter.ConvertFromString(arrColorList[i]));
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 動態判斷主題顏色的字體顏色
        /// </summary>
        public Color CalculateForegroundColor(Color background)
        {
            // An integer average of the channels above 127 picks black text. Example: (255 + 255 +
            // 0) / 3 = 170 gives black, and (0 + 0 + 255) / 3 = 85 gives white.
            if ((background.R + background.G + background.B) / 3 > 127)
            { return Colors.Black; }

            return Colors.White;
        }
    }
}
