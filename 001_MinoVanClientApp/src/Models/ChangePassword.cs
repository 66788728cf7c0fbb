/*
 * Carries an email with the old and new password for a password change.
 */
namespace MinoVan.Client.App.Models
{
    public class ChangePassword
    {
        public string Email { get; set; }
        public string NewPassword { get; set; }
        public string OldPassword { get; set; }
    }
}
