/*
 * Holds one stroke's points together with the pen color and width it uses.
 */
using System.Collections.Generic;
using System.Drawing;

namespace BookCore.Util
{
    class WinPointList
    {
        public List<PointF> PointList { get; set; }
        public Color PencilColor { get; set; }
        public float PencilWidth { get; set; }
    }
}
