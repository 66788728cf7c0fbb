/*
 * Exposes only the exp claim of a token, as a long.
 */
namespace MinoVan.Client.App.Models
{
    public class JwtToken
    {
        public long exp { get; set; }
    }
}
