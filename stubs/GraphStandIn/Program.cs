// Stand-in for Microsoft Graph v1.0, which these machines cannot reach: a small ASP.NET Core app
// that answers the requests ZenleRen365 makes, keeps everything in memory and computes each answer
// from what was stored. Its initial data comes from the JSON file named by the setting GraphData;
// collections page past the setting PageSize. Start it with
//   dotnet run --project stubs/GraphStandIn -- --urls http://127.0.0.1:5100
using System.Text.Json.Nodes;
using GraphStandIn;

// Here $skiptoken is a plain item offset that nextLink sets to skip plus pageSize, giving 5 and
// then 10 with a page size of five, whereas Graph's skip tokens are opaque strings.
GraphStandInApp.Create(args).Run();

namespace GraphStandIn
{
    public static class GraphStandInApp
    {
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            var dataPath = Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["GraphData"] ?? "graphdata.json");
            var store = new GraphStore(JsonNode.Parse(File.ReadAllText(dataPath))!.AsObject());
            var pageSize = builder.Configuration.GetValue("PageSize", 20);
            var app = builder.Build();
            var v1 = app.MapGroup("/v1.0");

            IResult Page(HttpContext ctx, IEnumerable<JsonObject> items)
            {
                var skip = int.TryParse(ctx.Request.Query["$skiptoken"], out var s) ? s : 0;
                var all = items.ToList();
                var page = new JsonObject { ["value"] = new JsonArray(all.Skip(skip).Take(pageSize).Select(i => (JsonNode)i.DeepClone()).ToArray()) };
                if (skip + pageSize < all.Count)
                {
                    var query = ctx.Request.Query.Where(q => q.Key != "$skiptoken").Select(q => $"{q.Key}={Uri.EscapeDataString(q.Value!)}")
                        .Append($"$skiptoken={skip + pageSize}");
                    page["@odata.nextLink"] = $"{BaseUrl(ctx)}{ctx.Request.PathBase}{ctx.Request.Path}?{string.Join("&", query)}";
                }
                return Results.Json(page);
            }

            static string BaseUrl(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";
            static async Task<JsonObject> Body(HttpContext ctx) => (await JsonNode.ParseAsync(ctx.Request.Body))!.AsObject();
            static IResult Json(object result, int status = 200) => result == null ? Results.NoContent() : Results.Json(result, statusCode: status);
            // Answers a GraphError with Graph's error body and its status code.
            static async Task<IResult> Guard(Func<Task<IResult>> work)
            {
                try
                {
                    return await work();
                }
                catch (GraphError e)
                {
                    return Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = e.Code, ["message"] = e.Message } }, statusCode: e.Status);
                }
            }
            void Get(string pattern, Func<HttpContext, IResult> handler) =>
                v1.MapGet(pattern, (Delegate)((HttpContext ctx) => Guard(() => Task.FromResult(handler(ctx)))));
            void Send(Func<string, Delegate, RouteHandlerBuilder> map, string pattern, Func<HttpContext, JsonObject, IResult> handler) =>
                map(pattern, (HttpContext ctx) => Guard(async () => handler(ctx, ctx.Request.HasJsonContentType() ? await Body(ctx) : null)));
            static string Route(HttpContext ctx, string name) => (string)ctx.Request.RouteValues[name]!;

            // The user and the calendar.
            Get("/me", ctx => Json(store.User));
            Get("/me/calendarView", ctx => Page(ctx, store.CalendarView(
                DateTimeOffset.Parse(ctx.Request.Query["startDateTime"]!).UtcDateTime, DateTimeOffset.Parse(ctx.Request.Query["endDateTime"]!).UtcDateTime)));
            Send(v1.MapPost, "/me/calendar/events", (ctx, body) => Json(store.AddEvent(body), 201));
            Get("/me/events/{id}", ctx => Json(store.Event(Route(ctx, "id"))));
            Send(v1.MapPatch, "/me/events/{id}", (ctx, body) => Json(store.UpdateEvent(Route(ctx, "id"), body)));

            // The drive "me".
            Get("/drives/me", ctx => Json(store.Drive));
            Get("/drives/me/root", ctx => Json(store.ItemView(store.RootId, BaseUrl(ctx), false)));
            Get("/drives/me/items/{id}", ctx => Json(store.ItemView(Route(ctx, "id"), BaseUrl(ctx), true)));
            Send(v1.MapDelete, "/drives/me/items/{id}", (ctx, body) => { store.DeleteItem(Route(ctx, "id")); return Results.NoContent(); });
            Get("/drives/me/items/{id}/children", ctx => Page(ctx, store.Children(Route(ctx, "id")).Select(c => store.ItemView(c, BaseUrl(ctx), false))));
            Send(v1.MapPost, "/drives/me/items/{id}/children", (ctx, body) => Json(store.ItemView(store.AddItem(Route(ctx, "id"), body), BaseUrl(ctx), false), 201));
            v1.MapPut("/drives/me/items/{id}/content", (HttpContext ctx, string id) => Guard(async () =>
            {
                using var content = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(content);
                store.SetContent(id, content.ToArray());
                return Json(store.ItemView(id, BaseUrl(ctx), false));
            }));
            Send(v1.MapPost, "/drives/me/items/{id}:/{name}:/createUploadSession", (ctx, body) => Json(new JsonObject
            {
                ["uploadUrl"] = $"{BaseUrl(ctx)}/upload/{store.CreateUploadSession(Route(ctx, "id"), Route(ctx, "name"), body?["item"]?["@microsoft.graph.conflictBehavior"]?.GetValue<string>())}",
                ["expirationDateTime"] = DateTime.UtcNow.AddHours(1).ToString("o"),
                ["nextExpectedRanges"] = new JsonArray("0-"),
            }));
            // The upload URL takes the file in slices, each with its Content-Range.
            app.MapPut("/upload/{session}", (HttpContext ctx, string session) => Guard(async () =>
            {
                using var slice = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(slice);
                var range = System.Net.Http.Headers.ContentRangeHeaderValue.Parse(ctx.Request.Headers.ContentRange!);
                var (item, received) = store.UploadSlice(session, range.From!.Value, range.Length!.Value, slice.ToArray());
                return item != null
                    ? Json(store.ItemView(item, BaseUrl(ctx), false), 201)
                    : Json(new JsonObject { ["expirationDateTime"] = DateTime.UtcNow.AddHours(1).ToString("o"), ["nextExpectedRanges"] = new JsonArray($"{received}-") }, 202);
            }));
            app.MapGet("/download/{id}", (string id) => Guard(() => Task.FromResult(Results.Bytes(store.Content(id), "application/octet-stream"))));

            // To Do.
            Get("/me/todo/lists", ctx => Page(ctx, store.TodoLists));
            Get("/me/todo/lists/{id}/tasks", ctx => Page(ctx, store.TodoTasks(Route(ctx, "id"))));
            Send(v1.MapPost, "/me/todo/lists/{id}/tasks", (ctx, body) => Json(store.AddTodoTask(Route(ctx, "id"), body), 201));
            Send(v1.MapPatch, "/me/todo/lists/{id}/tasks/{taskId}", (ctx, body) => Json(store.UpdateTodoTask(Route(ctx, "id"), Route(ctx, "taskId"), body)));

            // Planner and Teams.
            Get("/me/planner/plans", ctx => Page(ctx, store.Plans.Select(GraphStore.PlanView)));
            Send(v1.MapPost, "/planner/plans", (ctx, body) => Json(GraphStore.PlanView(store.AddPlan(body)), 201));
            Get("/planner/plans/{id}/tasks", ctx => Page(ctx, store.PlanTasks(Route(ctx, "id"))));
            Get("/planner/plans/{id}/details", ctx => Json(store.PlanDetails(Route(ctx, "id"))));
            Send(v1.MapPatch, "/planner/plans/{id}/details", (ctx, body) =>
            {
                store.UpdatePlanDetails(Route(ctx, "id"), ctx.Request.Headers.IfMatch.ToString(), body);
                return Results.NoContent();
            });
            Send(v1.MapPost, "/planner/buckets", (ctx, body) => Json(store.AddBucket(body), 201));
            Get("/planner/plans/{id}/buckets", ctx => Page(ctx, store.PlanBuckets(Route(ctx, "id"))));
            Get("/me/joinedTeams", ctx => Page(ctx, store.Teams));

            v1.MapFallback((HttpContext ctx) => Results.Json(new JsonObject
            {
                ["error"] = new JsonObject { ["code"] = "BadRequest", ["message"] = $"Unsupported request: {ctx.Request.Method} {ctx.Request.Path}" }
            }, statusCode: 400));
            return app;
        }
    }
}
