/*
 * Wraps a list of meetings that starts empty, so it is not null after construction.
 */
using System.Collections.Generic;

namespace MinoVan.Client.App.Models
{
    public class MeetingReturn
    {
        public List<Meeting> Meetings { get; set; }
        public MeetingReturn()
        {
            Meetings = new List<Meeting>();
        }
    }
}
