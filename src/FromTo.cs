using System;
using System.Collections.Generic;

namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// ページ範囲 ("1-5,7,9-" など) を解析し、ページ番号が範囲内かどうかを調べます。
    /// </summary>
    internal class FromTo
    {
        List<int[]> ranges = new List<int[]>();     // 開始ページ・終了ページの組 (開始順)
        int index;                                  // 調べている範囲

        /// <summary>
        /// ページ範囲を解析します。"-5" は 1 から、"9-" は最後までを表し、解釈できない区切りは無視します。
        /// </summary>
        public FromTo(string pageInfo)
        {
            foreach (string part in (pageInfo ?? "").Split(','))
            {
                string[] fromTo = part.Split('-');
                int from, to;
                if (part.Trim().Length != 0 && fromTo.Length <= 2 && GetPage(fromTo[0], 1, out from) &&
                    GetPage(fromTo[fromTo.Length - 1], int.MaxValue, out to))
                {
                    ranges.Add(new int[] { from, to });
                }
            }
            ranges.Sort((a, b) => a[0].CompareTo(b[0]));
        }

        private static bool GetPage(string text, int empty, out int page)
        {
            page = empty;
            return text.Trim().Length == 0 || int.TryParse(text.Trim(), out page);
        }

        /// <summary>
        /// 先頭の範囲から調べ直します。
        /// </summary>
        public void First()
        {
            index = 0;
        }

        /// <summary>
        /// ページ番号が範囲内かどうかを返します。ページ番号は First の後、昇順に渡します。
        /// </summary>
        public bool Check(int pageNo)
        {
            // Ranges that end before pageNo cannot hold it or any later page, so they are skipped
            // for good; First starts over.
            while (index < ranges.Count && ranges[index][1] < pageNo)
            {
                index++;
            }
            return index < ranges.Count && ranges[index][0] <= pageNo;
        }
    }
}
