/*
 * Class record whose GradeId setter clamps the grade and caches the matching label that
 * FullClassName uses.
 */
namespace BookReader.WPF.Entity
{
    public class GradeClass
    {
        private int gradeId = 0;
        private string gradeName = "";
        public string ClassId { get; set; }
        public string ClassName { get; set; }

        public int GradeId
        {
            get { return gradeId; }
            set
            {
                // Twelve labels indexed by GradeId - 1.
                string[] grades = new string[]{
                    "一年级",
                    "二年级",
                    "三年级",
                    "四年级",
                    "五年级",
                    "六年级",
                    "初一",
                    "初二",
                    "初三",
                    "高一",
                    "高二",
                    "高三"
                };

                // Out-of-range values are clamped into 1 to 12, so 0 becomes 1 and 15 becomes 12,
                // and the lookup below never overruns.
                if (value < 1)
                {
                    gradeId = 1;
                }
                else
                {
                    if (value > grades.Length)
                    {
                        gradeId = grades.Length;
                    }
                    else
                    {
                        gradeId = value;
                    }
                }
                gradeName = grades[gradeId - 1];
            }
        }

        /// <summary>
        /// Stays empty until GradeId is set.
        /// </summary>
        public string GradeName { get { return gradeName; } }

        public string FullClassName
        {
            get
            {
                // Without a grade label, the plain ClassName is returned; otherwise the label is
                // followed by ClassName in parentheses.
                if (string.IsNullOrEmpty(GradeName))
                {
                    return ClassName;
                }
                return GradeName + "(" + ClassName + ")";
            }
        }

    }
}
