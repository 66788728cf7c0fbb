/*
 * Holds sign-in settings: the authority, app ids, scopes to request and extra ones to consent, and
 * the user's ids. ForceSilent starts as false.
 */
namespace MinoVan.Client.App.Models
{
    public class MsalConfig
    {
        public MsalConfig()
        {
            ForceSilent = false;
        }
        public string Authority { get; set; }
        public string AppId { get; set; }
        public string WebApiAppId { get; set; }
        public string[] Scopes { get; set; }
        public string[] AdditionalScopesToConsent { get; set; }
        public string UserObjectId { get; set; }
        public string UserTenantId { get; set; }
        public string UserDisplayableId { get; set; }
        public bool ForceSilent { get; set; }
    }
}
