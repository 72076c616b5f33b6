/*
 * DPIRatio is a process-wide scale factor whose getter maps the unset value 0 to 1.
 */
namespace PelbeLixContext
{
    public class GraphicContext
    {
        /// <summary>
        /// 屏幕DPI比例
        /// </summary>
        private static float _DPIRatio;
        /// <summary>
        /// 屏幕DPI比例
        /// </summary>
        public static float DPIRatio
        {
            get
            {
                // Zero stands for "not set", so assigning 0 reads back as 1, while 1.5 reads back
                // as 1.5. Negative values are passed through as they are.
                if (_DPIRatio == 0) return 1;
                else return _DPIRatio;
            }
            set
            {
                _DPIRatio = value;
            }
        }

    }
}
