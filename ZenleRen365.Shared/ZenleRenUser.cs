using Microsoft.Graph;

namespace ZenleRen365.Shared
{
    /// <summary>
    /// The signed-in user, filled from Graph's /me once the user has signed in.
    /// </summary>
    public class ZenleRenUser
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }

        public async Task PopulateAsync(GraphServiceClient _graph)
        {
            var me = await _graph.Me.GetAsync();
            DisplayName = me.DisplayName;
            Email = me.Mail ?? me.UserPrincipalName;
        }
    }
}
