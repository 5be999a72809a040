// Stand-in for the Microsoft 365 sign-in, which these machines cannot reach: the user is signed
// out at first, authentication/login signs in as the user that Graph answers for /me, and
// authentication/logout signs out. The sign-in lasts as long as the browser's circuit.
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Graph;
using ZenleRen365.Shared;

namespace SignInStandIn
{
    public class SignInStandIn : AuthenticationStateProvider
    {
        private readonly GraphServiceClient _graph;
        private readonly ZenleRenUser _user;
        private ClaimsPrincipal _principal = new(new ClaimsIdentity());

        public SignInStandIn(GraphServiceClient graph, ZenleRenUser user)
        {
            _graph = graph;
            _user = user;
        }

        public override Task<AuthenticationState> GetAuthenticationStateAsync() => Task.FromResult(new AuthenticationState(_principal));

        /// <summary>
        /// Signs in as Graph's user and fills ZenleRenUser from /me.
        /// </summary>
        public async Task SignInAsync()
        {
            await _user.PopulateAsync(_graph);
            _principal = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, _user.DisplayName), new Claim(ClaimTypes.Email, _user.Email) }, "SignInStandIn"));
            NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
        }

        public void SignOut()
        {
            _principal = new ClaimsPrincipal(new ClaimsIdentity());
            NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
        }
    }
}
