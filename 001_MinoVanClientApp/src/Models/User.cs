/*
 * Extends Principal with email, principal name, name parts, group membership, login statistics and
 * archive details. Most flags and counts are nullable, so an unknown value stays distinct from
 * false or zero.
 */
using System;
using System.Collections.Generic;

namespace MinoVan.Client.App.Models
{
    public class User : Principal
    {
        public string Emailaddress { get; set; }
        public List<Group> Groups { get; set; } //navigation
        public string SourceId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool? IsExternal { get; set; }
        public bool? IsAppUser { get; set; }
        public bool? WelcomeEmail { get; set; }
        public DateTime? LastLogin { get; set; }
        public int? NrOfLogins { get; set; }
        public bool? IsArchived { get; set; }
        public DateTime? ArchiveDate { get; set; }
        public string UserPrincipalName { get; set; }
        public string DemoPassword { get; set; }
    }
    
}
