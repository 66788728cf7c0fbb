/*
 * A 2D point used by annotation geometry.
 */
using System;

namespace MinoVan.Models.Shared.Annotation
{
    public class PdfPoint
    {
        public PdfPoint()
            {

            }
            /// <summary>
            /// Rounds each coordinate to two decimals with midpoint-to-even, so 0.125 becomes 0.12;
            /// the setters store values unrounded.
            /// </summary>
            public PdfPoint(double x, double y)
            {
            X = Math.Round(x, 2);
            Y = Math.Round(y, 2);
        }


        public double X { get; set; }
        public double Y { get; set; }
    }
}
