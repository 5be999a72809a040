// The Graph stand-in's data: everything it was seeded with or has been sent, kept in memory.
using System.Globalization;
using System.Text.Json.Nodes;

namespace GraphStandIn
{
    /// <summary>
    /// A request Graph would refuse: answered with Graph's error body and this status code.
    /// </summary>
    public class GraphError : Exception
    {
        public int Status { get; }
        public string Code { get; }

        public GraphError(int status, string code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }

        public static GraphError NotFound(string what, string id) => new(404, "itemNotFound", $"The {what} '{id}' was not found.");
    }

    public class GraphStore
    {
        private readonly object _lock = new();
        private readonly List<JsonObject> _events = new();
        private readonly Dictionary<string, JsonObject> _items = new();
        private readonly Dictionary<string, byte[]> _content = new();
        private readonly Dictionary<string, (string Parent, string Name, string Conflict, MemoryStream Data)> _uploads = new();
        private readonly List<JsonObject> _todoLists;
        private readonly List<JsonObject> _plans;

        public JsonObject User { get; }
        public JsonObject Drive { get; }
        public string RootId { get; } = NewId();
        public List<JsonObject> Teams { get; }

        public GraphStore(JsonObject data)
        {
            User = data["user"]!.AsObject();
            Teams = Objects(data["teams"]);
            _todoLists = Objects(data["todoLists"]);
            _plans = Objects(data["plans"]);
            foreach (var plan in _plans)
            {
                plan["details"] = new JsonObject { ["id"] = plan["id"]!.GetValue<string>(), ["sharedWith"] = new JsonObject(), ["@odata.etag"] = NewEtag() };
                plan["buckets"] ??= new JsonArray();
                plan["tasks"] ??= new JsonArray();
            }
            Drive = new JsonObject { ["id"] = NewId(), ["driveType"] = "business", ["name"] = "OneDrive", ["owner"] = new JsonObject { ["user"] = new JsonObject { ["displayName"] = User["displayName"]?.GetValue<string>() } } };
            _items[RootId] = new JsonObject { ["id"] = RootId, ["name"] = "root", ["root"] = new JsonObject(), ["folder"] = new JsonObject() };
        }

        private static List<JsonObject> Objects(JsonNode node) => node?.AsArray().Select(n => n!.AsObject()).ToList() ?? new List<JsonObject>();
        private static string NewId() => Guid.NewGuid().ToString("N");
        private static string NewEtag() => $"W/\"{Guid.NewGuid():N}\"";
        private static string Text(JsonNode node) => node?.GetValue<string>();
        private static string Now() => DateTime.UtcNow.ToString("o");

        /// <summary>
        /// Copies the properties sent over the stored ones.
        /// </summary>
        private static void Merge(JsonObject target, JsonObject changes)
        {
            foreach (var (key, value) in changes)
            {
                if (!key.StartsWith("@odata"))
                {
                    target[key] = value?.DeepClone();
                }
            }
        }

        // ---- Calendar ----

        /// <summary>
        /// A dateTimeTimeZone turned into UTC; an unknown time zone is taken as UTC.
        /// </summary>
        private static DateTime Utc(JsonNode dateTimeTimeZone)
        {
            var local = DateTime.Parse(Text(dateTimeTimeZone["dateTime"]), CultureInfo.InvariantCulture, DateTimeStyles.None);
            var zone = Text(dateTimeTimeZone["timeZone"]);
            try
            {
                return zone == null || zone == "UTC" ? local : TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), TimeZoneInfo.FindSystemTimeZoneById(zone));
            }
            catch (TimeZoneNotFoundException)
            {
                return local;
            }
        }

        private static JsonObject UtcDateTime(DateTime utc) => new() { ["dateTime"] = utc.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture), ["timeZone"] = "UTC" };

        private void NormaliseEvent(JsonObject item)
        {
            foreach (var key in new[] { "start", "end" })
            {
                if (item[key] != null)
                {
                    item[key] = UtcDateTime(Utc(item[key]));
                }
            }
            foreach (var attendee in item["attendees"]?.AsArray() ?? new JsonArray())
            {
                attendee!["status"] ??= new JsonObject { ["response"] = "none", ["time"] = "0001-01-01T00:00:00Z" };
            }
            item["type"] = item["recurrence"] == null ? "singleInstance" : "seriesMaster";
        }

        public JsonObject AddEvent(JsonObject body)
        {
            lock (_lock)
            {
                var item = body.DeepClone().AsObject();
                item["id"] = NewId();
                item["iCalUId"] = NewId();
                item["createdDateTime"] = Now();
                item["isOrganizer"] = true;
                item["organizer"] = new JsonObject { ["emailAddress"] = new JsonObject { ["name"] = Text(User["displayName"]), ["address"] = Text(User["mail"]) ?? Text(User["userPrincipalName"]) } };
                item["body"] ??= new JsonObject { ["contentType"] = "html", ["content"] = "" };
                item["attendees"] ??= new JsonArray();
                item["location"] ??= new JsonObject { ["displayName"] = "" };
                NormaliseEvent(item);
                _events.Add(item);
                return item;
            }
        }

        public JsonObject Event(string id)
        {
            lock (_lock)
            {
                return _events.FirstOrDefault(e => Text(e["id"]) == id) ?? throw GraphError.NotFound("event", id);
            }
        }

        public JsonObject UpdateEvent(string id, JsonObject body)
        {
            lock (_lock)
            {
                var item = Event(id);
                Merge(item, body);
                NormaliseEvent(item);
                return item;
            }
        }

        /// <summary>
        /// The events that overlap the range, by start; a recurring event gives its occurrences.
        /// </summary>
        public List<JsonObject> CalendarView(DateTime start, DateTime end)
        {
            lock (_lock)
            {
                var found = new List<(DateTime Start, JsonObject Item)>();
                foreach (var item in _events)
                {
                    var first = Utc(item["start"]!);
                    var length = Utc(item["end"]!) - first;
                    var starts = item["recurrence"] == null ? new[] { first } : Occurrences(item["recurrence"]!, first, end);
                    foreach (var occurrence in starts.Where(s => s < end && s + length > start))
                    {
                        // Each occurrence keeps the series' own id and gets no seriesMasterId,
                        // unlike Graph, which gives every occurrence its own id and a
                        // seriesMasterId.
                        var copy = item.DeepClone().AsObject();
                        copy["start"] = UtcDateTime(occurrence);
                        copy["end"] = UtcDateTime(occurrence + length);
                        if (item["recurrence"] != null)
                        {
                            copy["type"] = "occurrence";
                        }
                        found.Add((occurrence, copy));
                    }
                }
                return found.OrderBy(f => f.Start).Select(f => f.Item).ToList();
            }
        }

        /// <summary>
        /// The starts of a series' occurrences before 'until': daily, weekly on its days or
        /// absolute monthly, ending never, after N occurrences or by a date.
        /// </summary>
        private static IEnumerable<DateTime> Occurrences(JsonNode recurrence, DateTime first, DateTime until)
        {
            var pattern = recurrence["pattern"]!;
            var range = recurrence["range"]!;
            var type = Text(pattern["type"]);
            var interval = Math.Max(1, pattern["interval"]?.GetValue<int>() ?? 1);
            var startDate = Text(range["startDate"]) is string s ? DateTime.Parse(s, CultureInfo.InvariantCulture) : first.Date;
            var endType = Text(range["type"]);
            var lastDate = endType == "endDate" ? DateTime.Parse(Text(range["endDate"]), CultureInfo.InvariantCulture) : DateTime.MaxValue.Date;
            var count = endType == "numbered" ? range["numberOfOccurrences"]!.GetValue<int>() : int.MaxValue;
            var days = pattern["daysOfWeek"]?.AsArray().Select(d => Enum.Parse<DayOfWeek>(Text(d), true)).ToList() ?? new List<DayOfWeek>();
            var weekOne = startDate.AddDays(-(int)startDate.DayOfWeek);
            var found = 0;
            for (var day = startDate; day <= lastDate && found < count && day + first.TimeOfDay < until; day = day.AddDays(1))
            {
                var months = (day.Year - startDate.Year) * 12 + day.Month - startDate.Month;
                // Pattern types other than these three, such as Graph's relativeMonthly,
                // absoluteYearly and relativeYearly, match no day here, so such a series yields no
                // occurrences, whereas Graph expands them.
                var matches = type switch
                {
                    "daily" => (day - startDate).Days % interval == 0,
                    "weekly" => days.Contains(day.DayOfWeek) && (day - weekOne).Days / 7 % interval == 0,
                    "absoluteMonthly" => day.Day == pattern["dayOfMonth"]!.GetValue<int>() && months % interval == 0,
                    _ => false,
                };
                if (matches)
                {
                    found++;
                    yield return day + first.TimeOfDay;
                }
            }
        }

        // ---- Drive ----

        private JsonObject Item(string id) => _items.TryGetValue(id, out var item) ? item : throw GraphError.NotFound("item", id);
        private static string ParentId(JsonObject item) => Text(item["parentReference"]?["id"]);

        /// <summary>
        /// The item as Graph shows it: with its folder's child count, its web address and, when
        /// asked for by id, the address its content downloads from.
        /// </summary>
        public JsonObject ItemView(string id, string baseUrl, bool withDownloadUrl)
        {
            lock (_lock)
            {
                return ItemView(Item(id), baseUrl, withDownloadUrl);
            }
        }

        public JsonObject ItemView(JsonObject item, string baseUrl, bool withDownloadUrl)
        {
            lock (_lock)
            {
                var view = item.DeepClone().AsObject();
                var id = Text(item["id"]);
                if (view["folder"] != null)
                {
                    view["folder"] = new JsonObject { ["childCount"] = _items.Values.Count(i => ParentId(i) == id) };
                    // A folder's webUrl here is its API children address, unlike Graph, whose
                    // webUrl opens the item in a browser.
                    view["webUrl"] = $"{baseUrl}/v1.0/drives/me/items/{id}/children";
                }
                else
                {
                    view["webUrl"] = $"{baseUrl}/download/{id}";
                    if (withDownloadUrl)
                    {
                        // This download address is fixed and never expires, unlike Graph's
                        // downloadUrl, which is pre-authenticated and valid only for a short time.
                        view["@microsoft.graph.downloadUrl"] = $"{baseUrl}/download/{id}";
                    }
                }
                return view;
            }
        }

        public List<JsonObject> Children(string id)
        {
            lock (_lock)
            {
                Item(id);
                return _items.Values.Where(i => ParentId(i) == id).OrderBy(i => Text(i["name"])).ToList();
            }
        }

        /// <summary>
        /// A new folder or file in the folder; a name already there is refused, renamed or
        /// replaced as @microsoft.graph.conflictBehavior says (fail when it says nothing).
        /// </summary>
        public JsonObject AddItem(string parentId, JsonObject body)
        {
            lock (_lock)
            {
                return AddItem(parentId, body, Text(body["@microsoft.graph.conflictBehavior"]) ?? "fail", null);
            }
        }

        private JsonObject AddItem(string parentId, JsonObject body, string conflict, byte[] content)
        {
            Item(parentId);
            var name = Text(body["name"]);
            var existing = _items.Values.FirstOrDefault(i => ParentId(i) == parentId && string.Equals(Text(i["name"]), name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                switch (conflict)
                {
                    case "replace":
                        DeleteTree(Text(existing["id"]));
                        break;
                    case "rename":
                        var stem = Path.GetFileNameWithoutExtension(name);
                        var extension = Path.GetExtension(name);
                        var number = 1;
                        while (_items.Values.Any(i => ParentId(i) == parentId && string.Equals(Text(i["name"]), $"{stem} {number}{extension}", StringComparison.OrdinalIgnoreCase)))
                        {
                            number++;
                        }
                        name = $"{stem} {number}{extension}";
                        break;
                    default:
                        throw new GraphError(409, "nameAlreadyExists", $"An item named '{name}' already exists.");
                }
            }
            var id = NewId();
            var item = new JsonObject
            {
                ["id"] = id,
                ["name"] = name,
                ["createdDateTime"] = Now(),
                ["lastModifiedDateTime"] = Now(),
                ["parentReference"] = new JsonObject { ["id"] = parentId, ["driveId"] = Text(Drive["id"]) },
            };
            if (body["folder"] != null)
            {
                item["folder"] = new JsonObject();
            }
            else
            {
                // Every file is given application/octet-stream, whereas OneDrive sets mimeType
                // from the file's type.
                item["file"] = new JsonObject { ["mimeType"] = "application/octet-stream" };
            }
            _items[id] = item;
            _content[id] = content ?? Array.Empty<byte>();
            item["size"] = _content[id].Length;
            return item;
        }

        public void SetContent(string id, byte[] content)
        {
            lock (_lock)
            {
                var item = Item(id);
                _content[id] = content;
                item["size"] = content.Length;
                item["lastModifiedDateTime"] = Now();
            }
        }

        public byte[] Content(string id)
        {
            lock (_lock)
            {
                Item(id);
                return _content[id];
            }
        }

        public void DeleteItem(string id)
        {
            lock (_lock)
            {
                Item(id);
                DeleteTree(id);
            }
        }

        private void DeleteTree(string id)
        {
            foreach (var child in _items.Values.Where(i => ParentId(i) == id).Select(i => Text(i["id"])).ToList())
            {
                DeleteTree(child);
            }
            _items.Remove(id);
            _content.Remove(id);
        }

        public string CreateUploadSession(string parentId, string name, string conflict)
        {
            lock (_lock)
            {
                Item(parentId);
                var session = NewId();
                _uploads[session] = (parentId, name, conflict ?? "replace", new MemoryStream());
                return session;
            }
        }

        /// <summary>
        /// Takes the next slice of an upload; with the last one the file is made in its folder.
        /// </summary>
        public (JsonObject Item, long Received) UploadSlice(string session, long from, long length, byte[] slice)
        {
            lock (_lock)
            {
                if (!_uploads.TryGetValue(session, out var upload))
                {
                    throw GraphError.NotFound("upload session", session);
                }
                if (from != upload.Data.Length)
                {
                    throw new GraphError(416, "invalidRange", $"Expected the range to start at {upload.Data.Length}.");
                }
                upload.Data.Write(slice);
                if (upload.Data.Length < length)
                {
                    return (null, upload.Data.Length);
                }
                _uploads.Remove(session);
                return (AddItem(upload.Parent, new JsonObject { ["name"] = upload.Name, ["file"] = new JsonObject() }, upload.Conflict, upload.Data.ToArray()), length);
            }
        }

        // ---- To Do ----

        public List<JsonObject> TodoLists
        {
            get
            {
                lock (_lock)
                {
                    return _todoLists.Select(l => { var view = l.DeepClone().AsObject(); view.Remove("tasks"); return view; }).ToList();
                }
            }
        }

        private JsonArray TaskArray(string listId)
        {
            var list = _todoLists.FirstOrDefault(l => Text(l["id"]) == listId) ?? throw GraphError.NotFound("list", listId);
            return (list["tasks"] ??= new JsonArray()).AsArray();
        }

        public List<JsonObject> TodoTasks(string listId)
        {
            lock (_lock)
            {
                return TaskArray(listId).Select(t => t!.AsObject()).ToList();
            }
        }

        public JsonObject AddTodoTask(string listId, JsonObject body)
        {
            lock (_lock)
            {
                var task = body.DeepClone().AsObject();
                task["id"] = NewId();
                task["createdDateTime"] = Now();
                task["status"] ??= "notStarted";
                task["importance"] ??= "normal";
                TaskArray(listId).Add(task);
                return task;
            }
        }

        public JsonObject UpdateTodoTask(string listId, string taskId, JsonObject body)
        {
            lock (_lock)
            {
                var task = TaskArray(listId).FirstOrDefault(t => Text(t!["id"]) == taskId)?.AsObject() ?? throw GraphError.NotFound("task", taskId);
                Merge(task, body);
                task["lastModifiedDateTime"] = Now();
                return task;
            }
        }

        // ---- Planner ----

        public static JsonObject PlanView(JsonObject plan)
        {
            var view = plan.DeepClone().AsObject();
            view.Remove("tasks");
            view.Remove("details");
            view.Remove("buckets");
            return view;
        }

        public List<JsonObject> Plans
        {
            get
            {
                lock (_lock)
                {
                    return _plans.ToList();
                }
            }
        }

        private JsonObject Plan(string id) => _plans.FirstOrDefault(p => Text(p["id"]) == id) ?? throw GraphError.NotFound("plan", id);

        public JsonObject AddPlan(JsonObject body)
        {
            lock (_lock)
            {
                if (!Teams.Any(t => Text(t["id"]) == Text(body["owner"])))
                {
                    throw new GraphError(400, "BadRequest", "A plan's owner must be a group the user belongs to.");
                }
                var id = NewId();
                var plan = new JsonObject
                {
                    ["id"] = id,
                    ["title"] = Text(body["title"]),
                    ["owner"] = Text(body["owner"]),
                    ["createdDateTime"] = Now(),
                    ["tasks"] = new JsonArray(),
                    ["buckets"] = new JsonArray(),
                    ["details"] = new JsonObject { ["id"] = id, ["sharedWith"] = new JsonObject(), ["@odata.etag"] = NewEtag() },
                };
                _plans.Add(plan);
                return plan;
            }
        }

        public List<JsonObject> PlanTasks(string id)
        {
            lock (_lock)
            {
                return Plan(id)["tasks"]!.AsArray().Select(t => { var task = t!.DeepClone().AsObject(); task["planId"] = id; return task; }).ToList();
            }
        }

        public JsonObject PlanDetails(string id)
        {
            lock (_lock)
            {
                return Plan(id)["details"]!.AsObject();
            }
        }

        /// <summary>
        /// Refused with 412 unless If-Match is the details' current etag.
        /// </summary>
        public void UpdatePlanDetails(string id, string ifMatch, JsonObject body)
        {
            lock (_lock)
            {
                var details = Plan(id)["details"]!.AsObject();
                if (ifMatch != Text(details["@odata.etag"]))
                {
                    throw new GraphError(412, "PreconditionFailed", "The If-Match header does not match the plan details' etag.");
                }
                if (body["sharedWith"] is JsonObject sharedWith)
                {
                    Merge(details["sharedWith"]!.AsObject(), sharedWith);
                    body.Remove("sharedWith");
                }
                Merge(details, body);
                details["@odata.etag"] = NewEtag();
            }
        }

        public List<JsonObject> PlanBuckets(string id)
        {
            lock (_lock)
            {
                return Plan(id)["buckets"]!.AsArray().Select(b => b!.AsObject()).ToList();
            }
        }

        public JsonObject AddBucket(JsonObject body)
        {
            lock (_lock)
            {
                var bucket = body.DeepClone().AsObject();
                bucket["id"] = NewId();
                Plan(Text(body["planId"]))["buckets"]!.AsArray().Add(bucket);
                return bucket;
            }
        }
    }
}
