/*
 * Configures and starts the Blazor Server app. It registers Radzen, localization, one Graph client
 * shared by every user, the per-circuit services the components use, and cookie authentication
 * whose state comes from SignInStandIn. It then maps static assets, the Razor components and
 * SignInStandIn's endpoints. Every service must be registered before builder.Build().
 */
using Ganss.Xss;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;
using Radzen;
using ZenleRen.Components;
using ZenleRen365.Components;
using ZenleRen365.Shared;

var builder = WebApplication.CreateBuilder(args);
// The app runs from its build: the libraries' and packages' static files are served from where they lie.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddRadzenComponents();
builder.Services.AddLocalization();
// This single client serves all circuits; AnonymousAuthenticationProvider adds no authorization
// header, and requests go to the address in Graph:BaseUrl.
builder.Services.AddSingleton(new GraphServiceClient(new HttpClient(), new AnonymousAuthenticationProvider(), builder.Configuration["Graph:BaseUrl"]));
// Each circuit gets its own HttpClient, separate from the one inside the shared Graph client.
builder.Services.AddScoped(_ => new HttpClient());
builder.Services.AddSingleton<IHtmlSanitizer, HtmlSanitizer>();
builder.Services.AddScoped<ZenleRenUser>();
builder.Services.AddScoped<ActivityLogService>();
builder.Services.AddScoped<AppConfiguration>();
builder.Services.AddScoped<ZenleRenActionItems>();
builder.Services.AddScoped<IMeeting, ZenleRenMeeting>();
builder.Services.AddScoped<SignInStandIn.SignInStandIn>();
// Resolving the provider as the same scoped SignInStandIn instance makes AuthorizeView and the
// cascading state read the state that this instance keeps.
builder.Services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<SignInStandIn.SignInStandIn>());
// An unauthenticated challenge redirects to /authentication/login, the path the login display also
// links to.
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie(options => options.LoginPath = "/authentication/login");
builder.Services.AddAuthorizationCore();
builder.Services.AddCascadingAuthenticationState();

var app = builder.Build();

// Razor component endpoints carry antiforgery metadata, and requests to them fail at runtime if
// this middleware is missing.
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
SignInStandIn.SignInStandIn.MapEndpoints(app);

app.Run();
