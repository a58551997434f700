/*
 * Stores the pupil's measured position, area and diameter; same shape as Glint but a separate
 * type.
 */
using System.Drawing;

namespace StrutturaDatiEyeTracker
{
    public class Pupil
    {
        private PointF coordinate;
        private double area;
        /// <summary>
        /// Area and Diameter are set independently; nothing keeps them consistent.
        /// </summary>
        private int diametro;

        public PointF Coordinates { get => coordinate; set => coordinate = value; }

        public double Area { get => area; set => area = value; }

        public int Diameter { get => diametro; set => diametro = value; }
    }
}
