/*
 * Tracks who is connected to the SignalR hub named status by maintaining StatusThread.Connections.
 * On connect or reconnect it reads a token from the Authorization header or the access_token query
 * string, validates it, resolves a user id through a session, and records the connection id
 * against that user id. On disconnect it removes the entry.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json;
using Renraro.ClientAPI.Hubs.Status;
using Pims;
using Pims.Dal;
using Pims.Web;
using Pims.Web.Authentication;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;

namespace Renraro.ClientAPI.Hubs
{
    [HubName("status")]
    public class StatusHub : Hub
    {
        /// <summary>
        /// Called when a new connection is made to the <see cref="StatusHub"/>
        /// </summary>
        /// <returns></returns>
        public override Task OnConnected()
        {
            addUserToConnections();

            return base.OnConnected();
        }

        public override Task OnReconnected()
        {
            addUserToConnections();

            return base.OnReconnected();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            // The removed username is discarded, and TryRemove does nothing when the id was never
            // added.
            StatusThread.Connections.TryRemove(Context.ConnectionId, out var username);

            return base.OnDisconnected(stopCalled);
        }

        private void addUserToConnections()
        {
            var token = Context.Headers["Authorization"] ?? Context.QueryString["access_token"];
            string username = token == null ? null : getUserIdFromToken(token.ToString());

            // Throwing here fails the connect callback, so an unidentified client is never
            // recorded and receives no status pushes.
            if (username == null)
                throw new Exception("Could not connect to Hub because userId is not known");

            // TryAdd leaves an existing entry unchanged, so a reconnect with the same connection
            // id keeps the first username.
            StatusThread.Connections.TryAdd(Context.ConnectionId, username);
        }

        private string getUserIdFromToken(string token)
        {
            var sessUserSettings = new Models.SessionUserSettings(createSesInfo(token));

            return sessUserSettings.UserID;
        }

        private ISesInfo createSesInfo(string token)
        {
            var renraroConnectionStringSettings = new Data.RenraroConnectionStringSettings();

            // Only the "Bearer " prefix is stripped, so a query-string token without that prefix
            // passes through unchanged.
            var claims = RenraroJwtAuthenticationAttribute.ValidateToken(token.Replace("Bearer ", "")).Claims;
            var claimsIdentity = new ClaimsIdentity(claims);

            var orgUserId = claimsIdentity.Claims.FirstOrDefault(claim => claim.Type == "organizationUser")?.Value;

            // A token carrying an organizationUser claim gets an organization-user session; any
            // other valid token gets a ClientApi session built from its claims.
            if (!string.IsNullOrEmpty(orgUserId))
                return SesInfoFactory.CreateSesInfoForOrganizationUser(renraroConnectionStringSettings, orgUserId);

            return SesInfoFactory.CreateSesInfo(renraroConnectionStringSettings, claimsIdentity, Model.UserAccessType.ClientApi);
        }
    }
}
