/*
 * Holds only a location's name.
 */
namespace MinoVan.Client.App.Models
{
    public class Location
    {
        public string Name { get; set; }
    }
}
