/*
 * Wraps a single email address as its only property.
 */
namespace MinoVan.Client.App.Models
{
    public class ResetEmail
    {
        public string Email { get; set; }
    }
}
