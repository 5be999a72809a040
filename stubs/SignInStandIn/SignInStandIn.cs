// Stand-in for the Microsoft 365 sign-in, which these machines cannot reach: the user is signed
// out at first, authentication/login signs the browser in as the user that Graph answers for /me
// with a sign-in cookie, which the browser keeps until it is closed, and authentication/logout
// removes the cookie.
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Graph;
using ZenleRen365.Shared;

namespace SignInStandIn
{
    public class SignInStandIn : AuthenticationStateProvider, IHostEnvironmentAuthenticationStateProvider
    {
        private readonly GraphServiceClient _graph;
        private readonly ZenleRenUser _user;
        private Task<AuthenticationState> _state = Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity())));

        public SignInStandIn(GraphServiceClient graph, ZenleRenUser user)
        {
            _graph = graph;
            _user = user;
        }

        public override Task<AuthenticationState> GetAuthenticationStateAsync() => _state;

        /// <summary>
        /// Takes the user of the browser's cookie, which the circuit hands on, and fills ZenleRenUser from /me as the sign-in does.
        /// </summary>
        public void SetAuthenticationState(Task<AuthenticationState> authenticationStateTask)
        {
            _state = PopulateUserAsync(authenticationStateTask);
            NotifyAuthenticationStateChanged(_state);
        }

        private async Task<AuthenticationState> PopulateUserAsync(Task<AuthenticationState> authenticationStateTask)
        {
            var state = await authenticationStateTask;
            if (state.User.Identity?.IsAuthenticated == true)
            {
                await _user.PopulateAsync(_graph);
            }
            return state;
        }

        /// <summary>
        /// The server's authentication/login, which signs the browser in as Graph's user and returns to
        /// the page asked for, and authentication/logout, which signs it out and returns to the home page.
        /// </summary>
        public static void MapEndpoints(IEndpointRouteBuilder app)
        {
            app.MapGet("/authentication/login", async (HttpContext http, GraphServiceClient graph, ZenleRenUser user, string returnUrl) =>
            {
                await user.PopulateAsync(graph);
                await http.SignInAsync(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, user.DisplayName), new Claim(ClaimTypes.Email, user.Email) }, "SignInStandIn")));
                return Results.LocalRedirect(returnUrl ?? "/");
            });
            app.MapGet("/authentication/logout", async (HttpContext http) =>
            {
                await http.SignOutAsync();
                return Results.LocalRedirect("/");
            });
        }
    }
}
