/*
 * Holds just the skip and take counts for one page of rows.
 */
namespace MinoVan.Client.App.Models
{
    public class Pager
    {
        public int TakeRows { get; set; }
        public int SkipRows { get; set; }

 

    }
}
