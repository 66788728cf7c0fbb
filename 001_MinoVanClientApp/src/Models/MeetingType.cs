/*
 * Builds on BaseMeeting to group a meeting type's meetings, tasks and decisions, along with a
 * disabled flag, an identifier and a list of ids.
 */
using System;
using System.Collections.Generic;
namespace MinoVan.Client.App.Models
{
    public class MeetingType : BaseMeeting
    {
        public bool Disabled { get; set; }
        public List<Meeting> Meetings { get; set; }
        public List<MinoVanTask> Tasks { get; set; }
        public List<Decision> Decisions { get; set; }
        public List<Guid> Ids { get; set; }
        public string Identifier{ get; set; }
    }
}
