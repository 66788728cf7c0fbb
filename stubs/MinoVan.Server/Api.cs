// Stand-in replacement for the MinoVan backend: the 28 routes the MinoVan client calls, with the
// JsonWrapper envelope {content, success}, camelCase names, enums as numbers, null values left out.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace MinoVan.Server
{
    /// <summary>
    /// Serves the client's HTTP routes from an in-memory Store loaded from seed.json beside the
    /// assembly, with the token lifetime read from the TokenMinutes setting (60 minutes if unset).
    /// Every route runs under a lock on that Store. Most routes go through Api, which gets the
    /// caller from the bearer header and then runs the route body. The caller is a user holding an
    /// unexpired token issued by /token, or a seeded user whose e-mail appears in a JWT-shaped
    /// token. A route body returns its result inside the {content, success} envelope. Errors become
    /// 400 or 401 responses with a message in Dutch when Accept-Language starts with "nl", else
    /// English, and every reply is serialized before the lock is released.
    /// </summary>
    public record MeetingFilter(int TakeRows, int SkipRows, int SortOrder, List<Guid> MeetingTypeIds, DateTime StartDate, DateTime EndDate);
    public record Vertical(int SearchVertical, bool Enabled);
    public record SearchFilter(string SearchTerm, List<Vertical> SearchVerticals, int TakeRows, int SkipRows, int SortOrder, List<Guid> MeetingTypeIds, DateTime StartDate, DateTime EndDate);
    public record EmailBody(string Email);
    public record PasswordBody(string Email, string NewPassword, string OldPassword);
    public record CommentBody(Guid? Id, string Comment, int CommentType, int ShareType, Guid? RelatedToId, Guid? TopicId, Guid? DecisionId, Guid? TaskId);
    public record AnnotationBody(int TenantId, Guid EntityId, int AttachmentType, List<JsonObject> Annotations);

    /// <summary>A business error: 400 with {"message"} in the caller's language.</summary>
    public class ApiError : Exception { public string Nl; public ApiError(string en, string nl) : base(en) { Nl = nl; } }

    public static class MinoVanServer
    {
        const string ApiPrefix = "/api/1.2.0/";
        static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

        /// <summary>Builds the server with the seed beside the assembly; it binds where --urls says.</summary>
        public static WebApplication Build(string[] args)
        {
            var b = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            b.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var db = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            db.TokenLifetime = TimeSpan.FromMinutes(b.Configuration.GetValue("TokenMinutes", 60.0));
            b.Services.AddSingleton(db);
            var app = b.Build();
            Map(app, db);
            return app;
        }

        /// <summary>Starts in-process, e.g. on "http://127.0.0.1:0" (a free port; app.Urls gives it).</summary>
        public static async Task<WebApplication> StartAsync(string url)
        {
            var app = Build(new[] { "--urls", url });
            await app.StartAsync();
            return app;
        }

        static void Map(WebApplication app, Store db)
        {
            var tenant = db.Data.Tenant;
            var log = app.Logger;

            // 1. Password grant (login, demo and the client's refresh).
            app.MapPost("/token", async (HttpContext c) =>
            {
                var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
                lock (db)
                {
                    if (form == null || (string)form["grant_type"] != "password")
                        return Send(new { error = "unsupported_grant_type", error_description = Say(c, "Only the password grant is supported.", "Alleen aanmelden met wachtwoord wordt ondersteund.") }, 400);
                    var u = db.Data.Users.FirstOrDefault(x => Same(x.Email, form["userName"]));
                    if (u == null || u.Password != form["password"])
                        return Send(new { error = "invalid_grant", error_description = Say(c, "The user name or password is incorrect.", "De gebruikersnaam of het wachtwoord is onjuist.") }, 400);
                    foreach (var old in db.Tokens.Where(t => t.Value.ExpiresUtc <= DateTime.UtcNow).ToList()) db.Tokens.Remove(old.Key);
                    var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                    var expires = DateTime.UtcNow.Add(db.TokenLifetime);
                    db.Tokens[token] = (u.Id, expires);
                    return Send(new { access_token = token, token_type = "bearer", expires_in = (int)db.TokenLifetime.TotalSeconds, userName = u.Email, fullName = u.Name, expires = expires.ToString("yyyy-MM-ddTHH:mm:ssZ") });
                }
            });

            // 2. Microsoft sign-in: the token is accepted for a seeded user's e-mail only.
            app.MapGet(ApiPrefix + "account/verifyoauthtoken", (HttpContext c) =>
            {
                lock (db)
                {
                    var (email, live) = Jwt(Bearer(c));
                    if (!live) return Send(new { message = Say(c, "The sign-in token is missing or has expired.", "Het aanmeldtoken ontbreekt of is verlopen.") }, 401);
                    var u = db.Data.Users.FirstOrDefault(x => Same(x.Email, email));
                    if (u == null) return Send(new { message = Say(c, $"There is no MinoVan account for {email}.", $"Er is geen MinoVan-account voor {email}.") }, 400);
                    return Ok(new { emailaddress = u.Email, userPrincipalName = u.Email, sourceId = u.Id.ToString(), name = u.Name, firstName = u.FirstName, lastName = u.LastName, tenants = new[] { new { id = tenant.Id, spHostUrl = tenant.SpHostUrl } } });
                }
            });

            // 3. Reset password: no token; the new password goes to the outbox (the log) instead of a mail.
            app.MapPost(ApiPrefix + "account/resetpassword", (HttpContext c, EmailBody body) =>
            {
                lock (db)
                {
                    var u = db.Data.Users.FirstOrDefault(x => Same(x.Email, body.Email?.Trim()));
                    if (u == null) return Send(new { message = Say(c, "No account is known for this e-mail address.", "Voor dit e-mailadres is geen account bekend.") }, 400);
                    u.Password = "Mv-" + RandomNumberGenerator.GetInt32(100000, 1000000);
                    db.Outbox.Add($"To {u.Email}: your new MinoVan password is {u.Password}");
                    log.LogInformation("Outbox: {Mail}", db.Outbox[^1]);
                    return Ok("sent");
                }
            });

            // 4. Change password: checks the old one and stores the new one; tokens stay valid.
            app.MapPost(ApiPrefix + "account/changepassword", (HttpContext c, PasswordBody body) => Api(c, db, u =>
            {
                if (!Same(body.Email, u.Email)) throw new ApiError("You can only change your own password.", "U kunt alleen uw eigen wachtwoord wijzigen.");
                if (u.Password != body.OldPassword) throw new ApiError("The current password is incorrect.", "Het huidige wachtwoord is onjuist.");
                if (string.IsNullOrEmpty(body.NewPassword)) throw new ApiError("The new password is empty.", "Het nieuwe wachtwoord is leeg.");
                u.Password = body.NewPassword;
                return "changed";
            }));

            // 5. Sign out: the token stops working.
            app.MapPost(ApiPrefix + "account/signout", (HttpContext c) => Api(c, db, u => { db.Tokens.Remove(Bearer(c)); return null; }));

            // 6-9. Meetings, meeting types, permissions.
            app.MapPost(ApiPrefix + "Meetings/GetFiltered", (HttpContext c, MeetingFilter f) => Api(c, db, u =>
                Sorted(Filtered(db, u, f.MeetingTypeIds, f.StartDate, f.EndDate), m => m.StartUtc, f.SortOrder)
                    .Skip(f.SkipRows).Take(f.TakeRows).Select(m => MeetingJson(db, m, false))));
            app.MapGet(ApiPrefix + "Meetings/Get", (HttpContext c, Guid? meetingId) => Api(c, db, u => MeetingJson(db, Visible(db, u, meetingId), true)));
            app.MapGet(ApiPrefix + "MeetingTypes/Get", (HttpContext c) => Api(c, db, u => db.Data.MeetingTypes.Select(t => TypeJson(db, t))));
            app.MapGet(ApiPrefix + "Permissions/Get", (HttpContext c, string spHostUrl) => Api(c, db, u =>
                !string.IsNullOrEmpty(tenant.SpHostUrl) && Same(spHostUrl?.TrimEnd('/'), tenant.SpHostUrl.TrimEnd('/')) && c.Request.Headers.ContainsKey("AdditionalAccessToken")));

            // 10-12. Decisions and tasks: per meeting with ?meetingId, else all of the caller's meetings.
            app.MapGet(ApiPrefix + "Decisions/Get", (HttpContext c, Guid? meetingId) => Api(c, db, u =>
                Items(db, u, db.Data.Decisions, meetingId).Select(d => DecisionJson(db, d))));
            app.MapGet(ApiPrefix + "Tasks/Get", (HttpContext c, Guid? meetingId) => Api(c, db, u =>
                Items(db, u, db.Data.Tasks, meetingId).Select(t => TaskJson(db, t))));
            app.MapGet(ApiPrefix + "Tasks/GetOpenTasks", (HttpContext c, Guid? meetingTypeId) => Api(c, db, u =>
                Items(db, u, db.Data.Tasks, null).Where(t => t.Owner.MeetingType.Id == meetingTypeId && t.Status != 3 && t.Status != 6).Select(t => TaskJson(db, t))));

            // 13-21. Comments: listed as the caller may see them, saved, deleted by their author only.
            app.MapGet(ApiPrefix + "Comments/GetTaskComments", (HttpContext c, Guid? taskId) => Api(c, db, u =>
                Comments(db, u, "task", Find(db, u, db.Data.Tasks, taskId).Id)));
            app.MapGet(ApiPrefix + "Comments/GetDecisionComments", (HttpContext c, Guid? decisionId) => Api(c, db, u =>
                Comments(db, u, "decision", Find(db, u, db.Data.Decisions, decisionId).Id)));
            app.MapGet(ApiPrefix + "Comments/GetTopicComments", (HttpContext c, Guid? meetingId) => Api(c, db, u =>
            {
                var m = Visible(db, u, meetingId);
                return db.Data.Comments.Where(x => x.On == "topic" && x.MeetingId == m.Id && Sees(u, x)).OrderBy(x => x.Created).Select(x => CommentJson(db, x)).ToList();
            }));
            foreach (var kind in new[] { "Task", "Decision", "Topic" })
            {
                app.MapPost(ApiPrefix + $"Comments/Save{kind}Comment", (HttpContext c, CommentBody body) => Api(c, db, u => SaveComment(db, u, body)));
                app.MapPost(ApiPrefix + $"Comments/Delete{kind}Comment", (HttpContext c, CommentBody body) => Api(c, db, u =>
                {
                    var x = db.Data.Comments.FirstOrDefault(x => x.Id == body.Id) ?? throw new ApiError("The comment does not exist.", "De opmerking bestaat niet.");
                    if (x.AuthorId != u.Id) throw new ApiError("Only the author can delete a comment.", "Alleen de schrijver kan een opmerking verwijderen.");
                    if (!x.Deleted) (x.Deleted, x.DeletedAt) = (true, DateTimeOffset.UtcNow);
                    return CommentJson(db, x);
                }));
            }

            // 22-23. Attachments and the PDF bytes (attachments by attachmentId, minutes by meetingId).
            app.MapGet(ApiPrefix + "Attachments/Get", (HttpContext c, Guid? meetingId) => Api(c, db, u =>
            {
                var m = Visible(db, u, meetingId);
                return db.Data.Attachments.Where(a => a.Owner == m).Select(a => AttachmentJson(db, a)).ToList();
            }));
            app.MapGet(ApiPrefix + "Attachment/DownloadFile", (HttpContext c, Guid? attachmentId, Guid? meetingId) => Api(c, db, u =>
            {
                if (attachmentId.HasValue == meetingId.HasValue) throw new ApiError("Give either attachmentId or meetingId.", "Geef attachmentId of meetingId.");
                var a = db.Data.Attachments.FirstOrDefault(x => x.Id == attachmentId);
                var m = Visible(db, u, a?.Owner.Id ?? meetingId);
                if (a == null && string.IsNullOrEmpty(m.MinutesFile)) throw new ApiError("This meeting has no minutes yet.", "Deze vergadering heeft nog geen notulen.");
                return Results.File(db.Files[a?.Id ?? m.Id], "application/pdf", a?.FileName ?? m.MinutesFile);
            }));

            // 24-25. Meeting-type history and the users of a meeting.
            app.MapGet(ApiPrefix + "MeetingTypeHistory/Get", (HttpContext c, Guid? meetingTypeId) => Api(c, db, u =>
                History(db, u, meetingTypeId)));
            app.MapGet(ApiPrefix + "Principals/GetAllUsers", (HttpContext c, Guid? meetingId) => Api(c, db, u =>
                Visible(db, u, meetingId).AllUsers.Select(UserJson)));

            // 26. Search over meetings, topics, attachments, tasks and decisions.
            app.MapPost(ApiPrefix + "Search/GetFiltered", (HttpContext c, SearchFilter f) => Api(c, db, u => Search(db, u, f)));

            // 27-28. Annotations of an attachment or of minutes, keyed by the client's name ("<localId>_<authorEmail>").
            app.MapPost(ApiPrefix + "Annotations/Get", (HttpContext c, AnnotationBody body) => Api(c, db, u =>
            {
                Annotated(db, u, body);
                return new { annotations = db.AnnotationsOf(body.EntityId).Values.Where(n => n["deleted"] == null && MaySee(u, n)).ToList(), errors = new string[0] };
            }));
            app.MapPost(ApiPrefix + "Annotations/Set", (HttpContext c, AnnotationBody body) => Api(c, db, u =>
            {
                Annotated(db, u, body);
                var store = db.AnnotationsOf(body.EntityId);
                var accepted = new List<JsonObject>();
                foreach (var n in body.Annotations ?? new())
                {
                    var email = (string)n["authorEmail"];
                    var key = (string)n["additionalProperties"]?["name"] ?? $"{(string)n["uniqueIdentifier"]}_{email}";
                    // Someone else's annotation, or an older version than the stored one: skipped.
                    if (!Same(email, u.Email)) continue;
                    if (store.TryGetValue(key, out var old) && (!Same((string)old["authorEmail"], u.Email) || Time(old) > Time(n))) continue;
                    if (!Guid.TryParse((string)n["uniqueIdentifier"], out var uid) || uid == Guid.Empty)
                        n["uniqueIdentifier"] = (Guid.TryParse((string)old?["uniqueIdentifier"], out var had) ? had : Guid.NewGuid()).ToString();
                    n["attachmentId"] = body.EntityId.ToString();
                    store[key] = n;
                    accepted.Add(n);
                }
                return new { annotations = accepted, errors = new string[0] };
            }));
        }

        #region Access
        /// <summary>Runs a route for the bearer's user under the store lock; 401 without a valid token, 400 on ApiError.</summary>
        static IResult Api(HttpContext c, Store db, Func<User, object> route)
        {
            lock (db)
            {
                var u = Caller(c, db);
                if (u == null) return Send(new { message = Say(c, "Not signed in, or the session has expired.", "Niet aangemeld, of de sessie is verlopen.") }, 401);
                try
                {
                    var result = route(u);
                    return result as IResult ?? Ok(result);
                }
                catch (ApiError e) { return Send(new { message = Say(c, e.Message, e.Nl) }, 400); }
            }
        }

        /// <summary>A token from /token that has not expired, or a Microsoft sign-in token of a seeded user.</summary>
        static User Caller(HttpContext c, Store db)
        {
            var token = Bearer(c);
            if (token == null) return null;
            if (db.Tokens.TryGetValue(token, out var t))
                return t.ExpiresUtc > DateTime.UtcNow ? db.Data.Users.First(u => u.Id == t.UserId) : null;
            var (email, live) = Jwt(token);
            return live ? db.Data.Users.FirstOrDefault(u => Same(u.Email, email)) : null;
        }

        static string Bearer(HttpContext c)
        {
            var h = c.Request.Headers.Authorization.ToString();
            return h.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) ? h.Substring(7).Trim() : null;
        }

        /// <summary>The e-mail claim of a JWT-shaped token (signature not checked) and whether it is unexpired.</summary>
        static (string Email, bool Live) Jwt(string token)
        {
            try
            {
                var part = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
                var claims = JsonNode.Parse(Convert.FromBase64String(part.PadRight(part.Length + (4 - part.Length % 4) % 4, '=')));
                var email = new[] { "verified_primary_email", "email", "upn", "preferred_username" }.Select(k => (string)claims[k]).FirstOrDefault(v => !string.IsNullOrEmpty(v));
                var exp = (long?)claims["exp"];
                return (email, email != null && (exp == null || DateTimeOffset.FromUnixTimeSeconds(exp.Value) > DateTimeOffset.UtcNow));
            }
            catch (Exception) { return (null, false); }
        }

        static Meeting Visible(Store db, User u, Guid? meetingId) =>
            db.Data.Meetings.FirstOrDefault(m => m.Id == meetingId && m.AllUsers.Contains(u))
            ?? throw new ApiError("This meeting does not exist or you have no access to it.", "Deze vergadering bestaat niet of u hebt er geen toegang toe.");

        static Item Find(Store db, User u, List<Item> items, Guid? id)
        {
            var i = items.FirstOrDefault(x => x.Id == id) ?? throw new ApiError("This item does not exist.", "Dit item bestaat niet.");
            Visible(db, u, i.Owner.Id);
            return i;
        }

        static Attachment Attached(Store db, User u, Guid id)
        {
            var a = db.Data.Attachments.FirstOrDefault(x => x.Id == id) ?? throw new ApiError("This attachment does not exist.", "Deze bijlage bestaat niet.");
            Visible(db, u, a.Owner.Id);
            return a;
        }

        /// <summary>Annotations belong to an attachment, or for minutes (attachmentType 1) to the meeting whose minutes they are.</summary>
        static void Annotated(Store db, User u, AnnotationBody body)
        {
            if (body.AttachmentType == 1) Visible(db, u, body.EntityId); else Attached(db, u, body.EntityId);
        }

        static bool Sees(User u, Comment x) => !x.Deleted && (x.ShareType != 1 || x.AuthorId == u.Id);

        /// <summary>The author, Public (3), or Shared (2) with the caller in sharedList.</summary>
        static bool MaySee(User u, JsonObject n) => Same((string)n["authorEmail"], u.Email) || (int?)n["shareType"] == 3
            || (int?)n["shareType"] == 2 && (n["sharedList"] as JsonArray ?? new JsonArray()).Any(e => Same((string)e, u.Email));
        #endregion

        #region Queries
        /// <summary>The caller's meetings of the given types inside the range. The client sends local midnight labelled Z, so
        /// the range is compared with local meeting times, as the client's own offline filter does.</summary>
        static IEnumerable<Meeting> Filtered(Store db, User u, List<Guid> types, DateTime start, DateTime end) =>
            db.Data.Meetings.Where(m => m.AllUsers.Contains(u) && (types == null || types.Count == 0 || types.Contains(m.MeetingType.Id))
                && m.StartUtc.ToLocalTime() >= start && m.EndUtc.ToLocalTime() <= end);

        static IEnumerable<T> Sorted<T>(IEnumerable<T> items, Func<T, DateTime> key, int sortOrder) =>
            sortOrder == 1 ? items.OrderByDescending(key) : items.OrderBy(key);

        static IEnumerable<Item> Items(Store db, User u, List<Item> items, Guid? meetingId)
        {
            var m = meetingId.HasValue ? Visible(db, u, meetingId) : null;
            return items.Where(i => m != null ? i.Owner == m : i.Owner.AllUsers.Contains(u)).ToList();
        }

        static List<object> Comments(Store db, User u, string on, Guid targetId) =>
            db.Data.Comments.Where(x => x.On == on && x.TargetId == targetId && Sees(u, x)).OrderBy(x => x.Created).Select(x => CommentJson(db, x)).ToList();

        /// <summary>The body carries one parent id (topic, decision or task); an edit carries the first comment's id as relatedToId.</summary>
        static object SaveComment(Store db, User u, CommentBody b)
        {
            var x = new Comment { Id = Guid.NewGuid(), AuthorId = u.Id, Text = b.Comment, ShareType = b.ShareType, CommentType = b.CommentType, RelatedToId = b.RelatedToId, Created = DateTimeOffset.UtcNow };
            if (b.TopicId.HasValue)
            {
                var t = db.Topics.GetValueOrDefault(b.TopicId.Value) ?? throw new ApiError("This agenda item does not exist.", "Dit agendapunt bestaat niet.");
                (x.On, x.TargetId, x.MeetingId) = ("topic", t.Id, Visible(db, u, t.MeetingId).Id);
            }
            else
            {
                var task = b.TaskId.HasValue;
                var i = Find(db, u, task ? db.Data.Tasks : db.Data.Decisions, b.TaskId ?? b.DecisionId);
                (x.On, x.TargetId, x.MeetingId) = (task ? "task" : "decision", i.Id, i.Owner.Id);
            }
            if (x.CommentType == 0) x.CommentType = x.On == "task" ? 1 : x.On == "decision" ? 2 : 4;
            db.Data.Comments.Add(x);
            return CommentJson(db, x);
        }

        /// <summary>Per meeting of the type: its minutes (if any), its tasks and its decisions; newest first.</summary>
        static List<object> History(Store db, User u, Guid? meetingTypeId)
        {
            object item(Meeting m, string id, int output, string reference, string title, string description, DateTime created, DateTime? due) => new
            {
                id, tenantId = db.Data.Tenant.Id, referenceNumber = reference, title, description, identifier = reference ?? m.Key, created,
                dueDate = due?.ToString("yyyy-MM-ddTHH:mm:ssZ"), meetingOutputType = output, meetingId = m.Id.ToString(), meetingTitle = m.Title,
                meetingStartTime = m.StartUtc, meetingEndTime = m.EndUtc, meetingTypeId = m.MeetingType.Id.ToString(),
            };
            var rows = new List<(DateTime, object)>();
            foreach (var m in db.Data.Meetings.Where(m => m.MeetingType.Id == meetingTypeId && m.AllUsers.Contains(u)))
            {
                if (!string.IsNullOrEmpty(m.MinutesFile)) rows.Add((m.EndUtc, item(m, m.Id.ToString(), 1, null, m.MinutesFile, null, m.EndUtc, null)));
                rows.AddRange(db.Data.Tasks.Where(t => t.Owner == m).Select(t => (t.Created, item(m, t.Id.ToString(), 2, t.Ref, t.Title, t.Description, t.Created, t.DueUtc))));
                rows.AddRange(db.Data.Decisions.Where(d => d.Owner == m).Select(d => (d.Created, item(m, d.Id.ToString(), 3, d.Ref, d.Title, d.Description, d.Created, null))));
            }
            return rows.OrderByDescending(r => r.Item1).Select(r => r.Item2).ToList();
        }

        /// <summary>Case-insensitive substring match over the enabled verticals of the caller's filtered meetings, sorted by meeting start.</summary>
        static List<object> Search(Store db, User u, SearchFilter f)
        {
            var term = f.SearchTerm?.Trim() ?? "";
            bool on(int v) => f.SearchVerticals == null || f.SearchVerticals.Any(s => s.SearchVertical == v && s.Enabled);
            bool hit(params string[] texts) => term.Length > 0 && texts.Any(t => t?.Contains(term, StringComparison.CurrentCultureIgnoreCase) == true);
            var hits = new List<(Meeting M, int Type, Guid Id, string Name)>();
            foreach (var m in Filtered(db, u, f.MeetingTypeIds, f.StartDate, f.EndDate))
            {
                if (on(1) && hit(m.Title, m.Description)) hits.Add((m, 1, m.Id, m.Title));
                if (on(2)) hits.AddRange(db.Flatten(m.Topics).Where(t => hit(t.Title, t.Description, t.MinutesText)).Select(t => (m, 2, t.Id, t.Title)));
                if (on(3)) hits.AddRange(db.Data.Attachments.Where(a => a.Owner == m && hit(a.FileName)).Select(a => (m, 3, a.Id, a.FileName)));
                if (on(4)) hits.AddRange(db.Data.Tasks.Where(t => t.Owner == m && hit(t.Ref, t.Title, t.Description)).Select(t => (m, 4, t.Id, t.Title)));
                if (on(5)) hits.AddRange(db.Data.Decisions.Where(d => d.Owner == m && hit(d.Ref, d.Title, d.Description)).Select(d => (m, 5, d.Id, d.Title)));
            }
            // entityType is written before name: the client's Name setter reads it.
            return Sorted(hits, h => h.M.StartUtc, f.SortOrder).Skip(f.SkipRows).Take(f.TakeRows).Select(h => (object)new
            {
                id = h.Id.ToString(), entityType = h.Type, name = h.Name, meetingTitle = h.M.Title, meetingId = h.M.Id.ToString(),
                meetingTypeId = h.M.MeetingType.Id.ToString(), dateStamp = h.M.StartUtc,
            }).ToList();
        }
        #endregion

        #region Shapes (the fields the client reads)
        static object TypeJson(Store db, MeetingType t) => new
        {
            id = t.Id, tenantId = db.Data.Tenant.Id, title = t.Title, identifier = t.Key, disabled = false,
            ids = db.Data.MeetingTypes.Where(x => x.Title == t.Title).Select(x => x.Id).ToList(),
        };

        static object UserJson(User u) => new
        {
            id = u.Id, name = u.Name, principalType = 1, emailaddress = u.Email, userPrincipalName = u.Email, firstName = u.FirstName, lastName = u.LastName,
            groups = u.Groups.Select(g => new { id = g.Id, name = g.Name, principalType = 2 }).ToList(),
        };

        static object MeetingJson(Store db, Meeting m, bool details) => new
        {
            id = m.Id, tenantId = db.Data.Tenant.Id, tenant = new { id = db.Data.Tenant.Id, spHostUrl = db.Data.Tenant.SpHostUrl },
            title = m.Title, description = m.Description, location = new { name = m.Location }, startTime = m.StartUtc, endTime = m.EndUtc,
            meetingTypeId = m.MeetingType.Id, meetingType = TypeJson(db, m.MeetingType), organizerId = db.User(m.Organizer).Id,
            created = m.StartUtc.AddDays(-14), timeLastModified = m.StartUtc.AddDays(-1), minutesFileName = m.MinutesFile,
            isPublished = m.MinutesFile != null, published = m.MinutesFile != null ? m.EndUtc : (DateTime?)null, numberedListRenderType = 0,
            joinOnlineMeetingUrl = m.Online,
            principals = m.Principals.Select(p => new { id = p.Id, name = p.Name, principalType = p.Type }).ToList(),
            allUsers = m.AllUsers.Select(UserJson).ToList(),
            topics = details ? m.Topics.Select(t => TopicJson(db, t)).ToList() : null,
        };

        static object TopicJson(Store db, Topic t) => new
        {
            id = t.Id, tenantId = db.Data.Tenant.Id, baseMeetingId = t.MeetingId, title = t.Title, description = t.Description, placeInList = t.Place,
            parentTopicId = t.ParentId?.ToString(), minutesText = t.MinutesText, subTopics = t.Sub.Select(s => TopicJson(db, s)).ToList(),
        };

        static object AttachmentJson(Store db, Attachment a) => new
        {
            id = a.Id, tenantId = db.Data.Tenant.Id, topicId = a.OnTopic.Id, fileName = a.FileName, fileExtension = Path.GetExtension(a.FileName),
            placeInList = 1, attachmentType = 0, created = a.Created, timeLastModified = a.Created, filePathOfCopy = a.CopyOfOriginal ?? "",
        };

        static object TaskJson(Store db, Item t) => new
        {
            id = t.Id, tenantId = db.Data.Tenant.Id, referenceNumber = t.Ref, title = t.Title, description = t.Description, status = t.Status, priority = t.Priority,
            completed = t.Status == 3, progress = t.Progress, dueDate = t.DueUtc, created = t.Created, timeLastModified = t.Created,
            meetingTypeId = t.Owner.MeetingType.Id, meetingType = TypeJson(db, t.Owner.MeetingType), topicId = t.OnTopic?.Id,
            meetingId = t.Owner.Id, meetingTitle = t.Owner.Title, organizerId = db.User(t.Owner.Organizer).Id, tags = new object[0],
            assignedTo = t.Assigned.Select(k => UserJson(db.User(k))).ToList(),
        };

        static object DecisionJson(Store db, Item d) => new
        {
            id = d.Id, referenceNumber = d.Ref, tenantId = db.Data.Tenant.Id.ToString(), title = d.Title, description = d.Description,
            meetingTypeId = d.Owner.MeetingType.Id, meetingType = TypeJson(db, d.Owner.MeetingType), topicId = d.OnTopic?.Id,
            decided = d.Owner.EndUtc, created = d.Created, timeLastModified = d.Created, meetingId = d.Owner.Id, meetingTitle = d.Owner.Title, tags = new object[0],
        };

        static object CommentJson(Store db, Comment x) => CommentJson(x, db.Data.Users.First(u => u.Id == x.AuthorId));

        static object CommentJson(Comment x, User author) => new
        {
            id = x.Id, taskId = x.On == "task" ? x.TargetId : (Guid?)null, decisionId = x.On == "decision" ? x.TargetId : (Guid?)null,
            topicId = x.On == "topic" ? x.TargetId : (Guid?)null, relatedToId = x.RelatedToId, userId = x.AuthorId,
            user = new { name = author.Name, emailaddress = author.Email }, comment = x.Text, shareType = x.ShareType, commentType = x.CommentType,
            created = x.Created, timeLastModified = x.Created, deleted = x.DeletedAt, sharedWith = new object[0],
        };
        #endregion

        #region Helpers
        static IResult Ok(object content) => Send(new { content, success = true });

        /// <summary>Serialized here, under the store lock, so no list is read while another request changes it.</summary>
        static IResult Send(object body, int status = 200) => Results.Text(JsonSerializer.Serialize(body, Json), "application/json", Encoding.UTF8, status);

        static string Say(HttpContext c, string en, string nl) => c.Request.Headers.AcceptLanguage.ToString().StartsWith("nl", StringComparison.OrdinalIgnoreCase) ? nl : en;

        static bool Same(string a, string b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static DateTimeOffset Time(JsonObject n) => DateTimeOffset.TryParse((string)n["timeLastModified"], out var t) ? t : DateTimeOffset.MinValue;
        #endregion
    }
}
