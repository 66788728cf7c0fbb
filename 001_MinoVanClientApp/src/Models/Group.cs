/*
 * A Principal that adds a description and its member users.
 */
using System.Collections.Generic;

namespace MinoVan.Client.App.Models
{
    public class Group : Principal
    {
        public string Description { get; set; }
        public List<User> Users { get; set; }
    }
}
