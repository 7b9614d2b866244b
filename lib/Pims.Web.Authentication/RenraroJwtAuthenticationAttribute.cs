using Microsoft.IdentityModel.Tokens;
using System;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;
using System.Web.Http.Results;

namespace Pims.Web.Authentication
{
    /// <summary>
    /// Signs in the caller of an action by the bearer JWT of the Renraro sign-in service (HS256 with the key of the
    /// appSetting RenraroJwtSigningKey, not expired); no token or a bad one answers 401
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class RenraroJwtAuthenticationAttribute : Attribute, IAuthenticationFilter
    {
        /// <param name="apiAccess">the kind of client the action serves; each kind signs in with the same bearer JWT here</param>
        public RenraroJwtAuthenticationAttribute(RenraroJwtType apiAccess = RenraroJwtType.User)
        {
            // Kept for the action to read; the token is checked the same way for every kind.
            ApiAccess = apiAccess;
        }

        public RenraroJwtType ApiAccess { get; }

        public bool AllowMultiple => false;

        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            var authorization = context.Request.Headers.Authorization;
            try
            {
                // The scheme must be exactly "Bearer". Any other scheme, or no header, passes
                // null, which the handler rejects with an ArgumentException.
                context.Principal = ValidateToken(authorization?.Scheme == "Bearer" ? authorization.Parameter : null);
            }
            catch (Exception e) when (e is ArgumentException || e is SecurityTokenException)
            {
                // Only these two exception kinds become a 401 with a Bearer challenge. Any other
                // exception goes on to the caller.
                context.ErrorResult = new UnauthorizedResult(new[] { new AuthenticationHeaderValue("Bearer") }, context.Request);
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// The principal of a token signed with the key and not expired; throws an ArgumentException or SecurityTokenException for any other
        /// </summary>
        public static ClaimsPrincipal ValidateToken(string token)
        {
            // The key is read on each call. A missing appSetting makes GetBytes throw an
            // ArgumentNullException, so every request answers 401.
            var parameters = new TokenValidationParameters
            {
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["RenraroJwtSigningKey"])),
                ValidAlgorithms = new[] { SecurityAlgorithms.HmacSha256 },
                ValidateIssuer = false,
                ValidateAudience = false,
                NameClaimType = "name",
                RoleClaimType = "role",
            };
            // Issuer and audience are not checked; signature and lifetime are. MapInboundClaims
            // false keeps the claim names as sent, so "name" and "role" match the claim types
            // above.
            return new JwtSecurityTokenHandler { MapInboundClaims = false }.ValidateToken(token, parameters, out _);
        }

        /// <summary>
        /// The challenge header comes from the error result set above, so nothing is added here.
        /// </summary>
        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken) => Task.FromResult(0);
    }

    public enum RenraroJwtType
    {
        User,
        RenraroUser,
        WebClient,
        Portal,
        BusinessPortal,
        SupplierPortalPreview,
        ExchangeServiceAccount,
        HttpHeaderCookieTicket,
    }
}
