// Stand-in replacement for the MinoVan backend: the in-memory data, loaded from seed.json at start.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MinoVan.Server
{
    public class Tenant { public int Id; public string Name, SpHostUrl; }
    public class User { public string Key, Name, FirstName, LastName, Email, Password; public Guid Id; public List<Group> Groups = new(); }
    public class Group { public string Key, Name; public List<string> Members = new(); public Guid Id; }
    public class MeetingType { public string Key, Title; public Guid Id; }
    public class TopicSeed { public string Key, Title, Description, MinutesText; public List<TopicSeed> Sub = new(); }
    public class Topic { public Guid Id, MeetingId; public Guid? ParentId; public string Key, Title, Description, MinutesText; public int Place; public List<Topic> Sub = new(); }

    public class Meeting
    {
        public string Key, Title, Description, Type, Agenda, Start = "10:00", Location, Organizer, MinutesFile, Online;
        public int Day, Duration = 60;
        public List<string> Users = new(), Groups = new();
        public Guid Id;
        public DateTime StartUtc, EndUtc;
        public MeetingType MeetingType;
        public List<Topic> Topics = new();
        public List<Principal> Principals = new();
        public List<User> AllUsers = new();
    }

    public class Principal { public Guid Id; public string Name; public int Type; }
    public class Attachment { public string Key, Meeting, Topic, FileName, CopyOfOriginal; public Guid Id; public Meeting Owner; public Topic OnTopic; public DateTime Created; }

    /// <summary>A task or a decision.</summary>
    public class Item
    {
        public string Key, Ref, Title, Description, Meeting, Topic;
        public int Status = 1, Priority = 2, Progress;
        public int? Due;
        public List<string> Assigned = new();
        public Guid Id;
        public Meeting Owner;
        public Topic OnTopic;
        public DateTime Created;
        public DateTime? DueUtc;
    }

    public class Comment
    {
        public string Key, On, Target, Author, Text, RelatedTo;
        public int ShareType = 2, CommentType, Day;
        public bool Deleted;
        public Guid Id, TargetId, MeetingId, AuthorId;
        public Guid? RelatedToId;
        public DateTimeOffset Created;
        public DateTimeOffset? DeletedAt;
    }

    public class Seed
    {
        public Tenant Tenant;
        public List<User> Users = new();
        public List<Group> Groups = new();
        public List<MeetingType> MeetingTypes = new();
        public Dictionary<string, List<TopicSeed>> Agendas = new();
        public List<Meeting> Meetings = new();
        public List<Attachment> Attachments = new();
        public List<Item> Tasks = new(), Decisions = new();
        public List<Comment> Comments = new();
        public List<JsonObject> Annotations = new();
    }

    public sealed class Store
    {
        public Seed Data;
        public Dictionary<Guid, Topic> Topics = new();
        /// <summary>PDF bytes by attachment id, and minutes by meeting id.</summary>
        public Dictionary<Guid, byte[]> Files = new();
        /// <summary>Annotations by attachment id (meeting id for minutes), then by the client's key (additionalProperties.name).</summary>
        public Dictionary<Guid, Dictionary<string, JsonObject>> Annotations = new();
        public Dictionary<string, (Guid UserId, DateTime ExpiresUtc)> Tokens = new();
        /// <summary>What reset-password would have mailed.</summary>
        public List<string> Outbox = new();
        public TimeSpan TokenLifetime = TimeSpan.FromHours(1);

        public static Guid IdOf(string key) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes("minovan/" + key)));

        public static Store Load(string path)
        {
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web) { IncludeFields = true });
            var s = new Store { Data = seed };
            var now = DateTime.UtcNow;
            foreach (var u in seed.Users) u.Id = IdOf("user/" + u.Key);
            foreach (var g in seed.Groups)
            {
                g.Id = IdOf("group/" + g.Key);
                foreach (var m in g.Members) s.User(m).Groups.Add(g);
            }
            foreach (var t in seed.MeetingTypes) t.Id = IdOf("type/" + t.Key);
            foreach (var m in seed.Meetings)
            {
                m.Id = IdOf("meeting/" + m.Key);
                m.MeetingType = seed.MeetingTypes.First(t => t.Key == m.Type);
                m.StartUtc = DateTime.Today.AddDays(m.Day).Add(TimeSpan.Parse(m.Start)).ToUniversalTime();
                m.EndUtc = m.StartUtc.AddMinutes(m.Duration);
                m.Topics = s.Plant(m, seed.Agendas.GetValueOrDefault(m.Agenda ?? "") ?? new(), null);
                var groups = seed.Groups.Where(g => m.Groups.Contains(g.Key)).ToList();
                var users = seed.Users.Where(u => m.Users.Contains(u.Key)).ToList();
                m.AllUsers = seed.Users.Where(u => users.Contains(u) || groups.Any(g => g.Members.Contains(u.Key))).ToList();
                m.Principals = users.Select(u => new Principal { Id = u.Id, Name = u.Name, Type = 1 })
                    .Concat(groups.Select(g => new Principal { Id = g.Id, Name = g.Name, Type = 2 })).ToList();
                if (!string.IsNullOrEmpty(m.MinutesFile))
                    s.Files[m.Id] = Pdf(new[] { new[] { m.MinutesFile, m.Title, m.StartUtc.ToLocalTime().ToString("dd MMM yyyy HH:mm"), "" }
                        .Concat(s.Flatten(m.Topics).Select(t => t.Title + (t.MinutesText == null ? "" : ": " + t.MinutesText))).ToArray() });
            }
            foreach (var a in seed.Attachments)
            {
                a.Id = IdOf("attachment/" + a.Key);
                a.Owner = s.Meeting(a.Meeting);
                a.OnTopic = s.TopicOf(a.Owner, a.Topic);
                a.Created = new[] { a.Owner.StartUtc.AddDays(-3), now }.Min();
                s.Files[a.Id] = Pdf(new[] { a.FileName, a.Owner.Title, "Agenda item: " + a.OnTopic.Title }, new[] { a.FileName, "Page 2" });
            }
            foreach (var i in seed.Tasks.Concat(seed.Decisions))
            {
                i.Id = IdOf("item/" + i.Key);
                i.Owner = s.Meeting(i.Meeting);
                i.OnTopic = s.TopicOf(i.Owner, i.Topic);
                i.Created = i.Owner.EndUtc;
                i.DueUtc = i.Due == null ? null : DateTime.Today.AddDays(i.Due.Value).AddHours(17).ToUniversalTime();
            }
            foreach (var c in seed.Comments)
            {
                c.Id = IdOf("comment/" + c.Key);
                c.AuthorId = s.User(c.Author).Id;
                c.Created = DateTimeOffset.UtcNow.AddDays(c.Day);
                c.RelatedToId = c.RelatedTo == null ? null : IdOf("comment/" + c.RelatedTo);
                c.DeletedAt = c.Deleted ? c.Created : null;
                if (c.On == "topic")
                {
                    var m = s.Meeting(c.Target.Split('/')[0]);
                    (c.TargetId, c.MeetingId, c.CommentType) = (s.TopicOf(m, c.Target.Split('/')[1]).Id, m.Id, 4);
                }
                else
                {
                    var i = seed.Tasks.Concat(seed.Decisions).First(x => x.Key == c.Target);
                    (c.TargetId, c.MeetingId, c.CommentType) = (i.Id, i.Owner.Id, c.On == "task" ? 1 : 2);
                }
            }
            foreach (var n in seed.Annotations)
            {
                var a = seed.Attachments.First(x => x.Key == (string)n["attachment"]);
                var author = s.User((string)n["author"]);
                var id = IdOf("annotation/" + (string)n["key"]);
                foreach (var k in new[] { "attachment", "author", "key" }) n.Remove(k);
                n["uniqueIdentifier"] = id.ToString();
                n["attachmentId"] = a.Id.ToString();
                n["meetingId"] = a.Owner.Id.ToString();
                n["author"] = author.Name;
                n["authorEmail"] = author.Email;
                n["created"] = DateTimeOffset.UtcNow.AddDays(-1).ToString("o");
                n["timeLastModified"] = (string)n["created"];
                n["additionalProperties"] = new JsonObject { ["name"] = $"{id}_{author.Email}" };
                s.AnnotationsOf(a.Id)[$"{id}_{author.Email}"] = n;
            }
            return s;
        }

        List<Topic> Plant(Meeting m, List<TopicSeed> seeds, Topic parent) => seeds.Select((t, i) =>
        {
            var topic = new Topic { Id = IdOf($"topic/{m.Key}/{t.Key}"), MeetingId = m.Id, ParentId = parent?.Id, Key = t.Key, Title = t.Title, Description = t.Description, MinutesText = t.MinutesText, Place = i + 1 };
            Topics[topic.Id] = topic;
            topic.Sub = Plant(m, t.Sub, topic);
            return topic;
        }).ToList();

        public IEnumerable<Topic> Flatten(IEnumerable<Topic> topics) => topics.SelectMany(t => new[] { t }.Concat(Flatten(t.Sub)));
        public User User(string key) => Data.Users.First(u => u.Key == key);
        public Meeting Meeting(string key) => Data.Meetings.First(m => m.Key == key);
        Topic TopicOf(Meeting m, string key) => Flatten(m.Topics).First(t => t.Key == key);
        public Dictionary<string, JsonObject> AnnotationsOf(Guid attachmentId) =>
            Annotations.TryGetValue(attachmentId, out var d) ? d : Annotations[attachmentId] = new();

        /// <summary>A small valid PDF: one page per array of text lines, Helvetica.</summary>
        public static byte[] Pdf(params string[][] pages)
        {
            string esc(string l) => l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var objs = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((_, i) => $"{4 + 2 * i} 0 R"))}] /Count {pages.Length} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            };
            for (var i = 0; i < pages.Length; i++)
            {
                var text = "BT /F1 14 Tf 72 790 Td 20 TL " + string.Join(" ", pages[i].Select(l => $"({esc(l)}) '")) + " ET";
                objs.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
                objs.Add($"<< /Length {Encoding.Latin1.GetByteCount(text)} >>\nstream\n{text}\nendstream");
            }
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objs.Count; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objs[i]}\nendobj\n");
            }
            var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objs.Count + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) pdf.Append($"{o:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objs.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
