/*
 * Names the callback that a result is sent back to; the name is optional when constructing.
 */
namespace MinoVan.Client.App.Models
{
    public class Callback
    {
        public Callback()
        {
        }

        public Callback(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
