/*
 * Static holder for the current grade, subject and class id, with helpers that convert between
 * grade text and grade numbers.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BookReader.WPF.Utils
{
    public static class ConstantType
    {
        /// <summary>
        /// The array index equals the grade number: 1 to 9 map to numerals, and 10 to 12 map to
        /// full labels that take no suffix.
        /// </summary>
        private static readonly string[] CaseList = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九", "高一", "高二", "高三" };
        /// <summary>
        /// Maps grade text with its suffix removed to a number from 1 to 12.
        /// </summary>
        private static readonly Dictionary<string, string> CapitalDict = new Dictionary<string, string>()
        {
            {"一","1"},
            {"二","2"},
            {"三","3"},
            {"四","4"},
            {"五","5"},
            {"六","6"},
            {"七","7"},
            {"八","8"},
            {"九","9"},
            {"高一","10"},
            {"高二","11"},
            {"高三","12"},
        };
        public static string Grade { get; set; }
        public static string Subject { get; set; }
        public static string ClassId { get; set; }

        public static string GetGradeNumber()
        {
            // A purely numeric Grade is returned unchanged; otherwise the suffix is stripped and
            // looked up, so 二年级 becomes 二 and then 2, and unknown text gives an empty string.
            Regex regex = new Regex(@"^[0-9]+$");
            if (regex.IsMatch(Grade))
                return Grade;
            var num = Grade.Replace("年级", "");
            if (CapitalDict.ContainsKey(num))
                return CapitalDict[num];
            return "";
        }

        /// <summary>
        /// 根据年级转换文字
        /// </summary>
        /// <param name="gradeBy"></param>
        /// <returns></returns>
        public static string CaseGrade(int gradeBy)
        {
            string value = "";

            // Negative input falls back to index 1, and values above 12 return the last label.
            // Values 10 to 12 return their label without the suffix, while 0 to 9 get the suffix
            // appended, so 3 gives 三年级.
            if (gradeBy < 0)
            {
                value = CaseList[1];
            }
            else
            {
                if (gradeBy > CaseList.Length - 1)
                {
                    return CaseList[CaseList.Length - 1];
                }
                else
                {
                    if (gradeBy > 9)
                        return CaseList[gradeBy];
                    value = CaseList[gradeBy];
                }
            }
            return value + "年级";
        }
    }
}
