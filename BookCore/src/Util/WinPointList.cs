using System.Collections.Generic;
using System.Drawing;

namespace BookCore.Util
{
    // 将浮点数的点坐标数组改名为WinPointList
    class WinPointList
    {
        /// <summary>
        /// Points of one drawn line in order; lines with fewer than two points are never drawn.
        /// </summary>
        public List<PointF> PointList { get; set; }
        public Color PencilColor { get; set; }
        public float PencilWidth { get; set; }
    }
}
