/*
 * Parses a pipe-separated list of comma-separated code and name pairs into a dictionary keyed by
 * code, and writes the codes back out joined by the delimiter. ClassifyTags.ParseString passes
 * each non-empty segment to ClassifyTag.ParseString.
 */
using System;
using System.Collections.Generic;

namespace TCoreQuoteService
{
    /// <summary>
    /// 用於處理報價單 Tag Model
    /// </summary>
    public class ClassifyTag
    {
        public string Tag { get; set; }
        public string TagName { get; set; }

        public override string  ToString()
        {
            return Tag ;
        }
        /// <summary>
        /// Needs at least two comma parts or the indexing throws; "A1,Tools,x" gives Tag "A1" and
        /// TagName "Tools", and later parts are ignored.
        /// </summary>
        public static ClassifyTag ParseString(string classId)
        {//處理分類編號
            string[] arr = classId.Split(',');
            return new ClassifyTag() { Tag = arr[0], TagName = arr[1] };
        }
    }
    public class ClassifyTags
    {
        public static string delimStr = "|";
        public Dictionary<string, ClassifyTag> Tags { get; set; }
        /// <summary>
        /// Writes only each tag's code, so parsed "A1,Tools|B2,Parts" renders as "A1|B2"; null Tags
        /// gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string rp = "";
            if (Tags != null)
            {
                foreach (var item in Tags)
                {
                    if (!rp.Equals(""))
                    {
                        rp += delimStr;
                    }
                    rp += item.Value.ToString();
                }
            }
            return rp;
        }
        public static ClassifyTags ParseString(string classIds)
        {//處理分類編號
            // Splits on a literal '|' rather than delimStr, and empty segments, as in "A1,X||",
            // are skipped.
            string[] arr = classIds.Split('|');
            ClassifyTags rp = new ClassifyTags() { Tags = new Dictionary<string, ClassifyTag>() };
            foreach (string item in arr)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    ClassifyTag p = ClassifyTag.ParseString(item);
                    // Add throws on a repeated tag code.
                    rp.Tags.Add(p.Tag, p);
                }
            }
            return rp;
        }
    }
}
