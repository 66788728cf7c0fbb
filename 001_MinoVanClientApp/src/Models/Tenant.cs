/*
 * An int id with two strings, SpHostUrl and Authority.
 */
namespace MinoVan.Client.App.Models
{
    public class Tenant
    {
        public int Id { get; set; }

        public string SpHostUrl { get; set; }
        public string Authority { get; set; }
    }
}
