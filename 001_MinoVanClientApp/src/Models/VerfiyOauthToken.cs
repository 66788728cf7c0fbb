/*
 * Carries a user's email, principal name, source id and name parts, together with a list of
 * tenants, as one object.
 */
using MinoVan.Client.App.Models;
using System.Collections.Generic;

namespace MinoVan.Client.App.Models
{
    public class VerfiyOauthToken
    {
        public string Emailaddress { get; set; }
        public string UserPrincipalName { get; set; }
        public string SourceId { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public List<Tenant> Tenants { get; set; }
    }
}
