/*
 * Sorts group results by the number in the second space-separated word of each key, so keys "x 2"
 * and "x 10" compare as 2 before 10 rather than as text.
 */
using Syncfusion.DataSource.Extensions;
using System.Collections.Generic;

namespace MinoVan.Client.App.Helpers
{
    public class AnnotationGroupComparer : IComparer<GroupResult>
    {
        public int Compare(GroupResult x, GroupResult y)
        {
            var item1 = x.Key.ToString();
            var item2 = y.Key.ToString();
            // Each key needs a space and a second word that parses as an Int16, or this line
            // throws.
            var dayNumber1 = System.Convert.ToInt16(item1.Split(' ')[1]);
            var dayNumber2 = System.Convert.ToInt16(item2.Split(' ')[1]);

            if (dayNumber1 == dayNumber2)
                return 0;
            else if (dayNumber1 < dayNumber2)
                return -1;
            return 1;
        }
    }
}
