/*
 * Serves web API endpoints for comments attached to items and for mentions addressed to users.
 * Every action follows the same order: set the culture from a language value, create a session
 * info object, then work on the data. Reads, deletion and the read flag go straight to the data
 * layer, while creating and updating a comment go through NotificationMentionsLogic. Results are
 * wrapped in API models, and each record gets a display name from one of two private helpers. The
 * helpers look up a user first, then an organization, and use localized text when the lookup gives
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using NSwag.Annotations;
using Pims;
using Pims.Dal;
using Pims.Util.Extensions;
using Pims.Web.Authentication;
using Renraro.Logic.NotificationsLogic;
using Renraro.Logic.StandardItems;
using Renraro.Model;
using Renraro.ClientAPI.Models;
using Renraro.Localization;

namespace Renraro.ClientAPI.Controllers
{
    /// <summary>
    /// Any origin, header and method is allowed by CORS, and every action also carries the JWT
    /// authentication attribute.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
    public class NotificationsController : BaseController
    {
        #region Notification Comments

        [RenraroJwtAuthentication]
        [HttpGet]
        [Route("notifications/comments/items/{itemId:int}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<ApiNotificationComment>))]
        public IHttpActionResult GetItemNotifications(int itemId, string language)
        {
            // Called before CreateSesInfo and before any getDisplayName call, so culture is
            // already set when fallback text may be produced.
            InitializeCulture(language);
            ISesInfo sesInfo = CreateSesInfo();

            // Get all notifications for the item
            IEnumerable<NotificationComment> notifications = sesInfo.DAL.NotificationCommentsDb.GetAllItemComments(itemId);

            // Transform to display elements for UI
            List<ApiNotificationComment> itemNotifications = new List<ApiNotificationComment>();
            // Each comment triggers its own display-name lookup. An item with no comments yields
            // an empty list, which is still returned with 200.
            foreach (NotificationComment notification in notifications)
            {
                itemNotifications.Add(new ApiNotificationComment(notification, getDisplayName(sesInfo, notification)));
            }

            return Content<List<ApiNotificationComment>>(HttpStatusCode.OK, itemNotifications);
        }

        [RenraroJwtAuthentication]
        [HttpPost]
        [Route("notifications/comments/items/{itemId:int}/{featureId:int}/{dataLanguage}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiNotificationComment))]
        public IHttpActionResult CreateItemNotificationComment(int itemId, int featureId, string dataLanguage, [FromBody] ApiItemNotificationComment apiNotification, string uiLanguage)
        {
            // Only uiLanguage sets the culture. The dataLanguage route value is handed to ToModel
            // together with itemId and featureId.
            InitializeCulture(uiLanguage);
            ISesInfo sesInfo = CreateSesInfo();

            // Insert notification
            NotificationComment notification = apiNotification.ToModel(itemId, featureId, dataLanguage);

            // The response is built from the object returned here, not from the input, so the
            // display name comes from the stored UserId or OrganizationId.
            NotificationComment insertedNotification = NotificationMentionsLogic.CreateItemNotificationComment(sesInfo, notification);

            return Content<ApiNotificationComment>(HttpStatusCode.OK, new ApiNotificationComment(insertedNotification, getDisplayName(sesInfo, insertedNotification)));
        }


        [RenraroJwtAuthentication]
        [HttpPut]
        [Route("notifications/comments/{notificationId:int}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiNotificationComment))]
        public IHttpActionResult UpdateItemNotificationCommentText(int notificationId, [FromBody] ApiNotificationComment apiNotification, string language)
        {
            InitializeCulture(language);

            // The check runs before the session is created, so a mismatch such as URI 7 with body
            // Id 8 throws without touching the data layer.
            if (notificationId != apiNotification.Id)
                throw new NotificationValidationException("The Id in the URI and the body is not equal");

            ISesInfo sesInfo = CreateSesInfo();

            // Update notification
            NotificationComment notification = apiNotification.ToModel();

            // As with creation, the response uses the returned comment, so its display name
            // reflects the author fields of the updated record.
            NotificationComment updateNotification = NotificationMentionsLogic.UpdateItemNotificationComment(sesInfo, notification);
            
            return Content<ApiNotificationComment>(HttpStatusCode.OK, new ApiNotificationComment(updateNotification, getDisplayName(sesInfo, updateNotification)));
        }

        [RenraroJwtAuthentication]
        [HttpDelete]
        [Route("notifications/comments/{notificationId:int}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(string))]
        public IHttpActionResult DeleteItemNotification(int notificationId, string language)
        {
            InitializeCulture(language);
            // Unlike create and update, deletion calls the DAL directly and not
            // NotificationMentionsLogic, and Ok is returned with no body.
            ISesInfo sesInfo = CreateSesInfo();

            // Delete notification
            sesInfo.DAL.NotificationCommentsDb.Delete(notificationId);

            // Return result
            return Ok();
        }
        #endregion

        #region Notification Mentions

        [RenraroJwtAuthentication]
        [HttpGet]
        [Route("notifications/mentions/users")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<ApiNotificationMentionUser>))]
        public IHttpActionResult GetNotificationMentionUsers(string language)
        {
            InitializeCulture(language);
            ISesInfo sesInfo = CreateSesInfo();

            // Get all user users and strip to essential attributes
            List<User> users = sesInfo.DAL.Users.GetAllUsers();

            // Select is deferred, so each user is converted to ApiNotificationMentionUser only
            // when the response content is enumerated.
            return Content<IEnumerable<ApiNotificationMentionUser>>(HttpStatusCode.OK, users.Select(user => new ApiNotificationMentionUser(user)));
        }

        [RenraroJwtAuthentication]
        [HttpGet]
        [Route("notifications/mentions/{userId}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<ApiNotificationMention>))]
        public IHttpActionResult GetNotificationMentions(string userId, string language, NotificationMentionReadStatus? status = null, DateTimeOffset? fromdate = null, DateTimeOffset? todate = null)
        {
            InitializeCulture(language);
            ISesInfo sesInfo = CreateSesInfo();

            // Get all notification mentions for the user and transform model
            IEnumerable<NotificationMention> mentions = sesInfo.DAL.NotificationMentionsDb.GetAllItemMentionsForUser(userId, status, fromdate, todate);

            // The optional status and date bounds are passed unchanged to the DAL. Display names
            // are resolved lazily through the Select, one lookup per mention.
            return Content<IEnumerable<ApiNotificationMention>>(HttpStatusCode.OK, mentions.Select(m => new ApiNotificationMention(m, getDisplayName(sesInfo, m))));
        }

        [RenraroJwtAuthentication]
        [HttpPut]
        [Route("notifications/mentions/{mentionId:int}/read")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<ApiNotificationMention>))]
        public IHttpActionResult SetNotificationMentionRead(int mentionId, string language)
        {
            InitializeCulture(language);
            // PUT on this route sets the read flag to true, and DELETE on the same route sets it
            // back to false.
            ISesInfo sesInfo = CreateSesInfo();

            // set Mention as read / accepted
            sesInfo.DAL.NotificationMentionsDb.UpdateRead(mentionId, true);
            
            return Ok();
        }

        [RenraroJwtAuthentication]
        [HttpDelete]
        [Route("notifications/mentions/{mentionId:int}/read")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<ApiNotificationMention>))]
        public IHttpActionResult UnsetNotificationMentionRead(int mentionId, string language)
        {
            InitializeCulture(language);
            ISesInfo sesInfo = CreateSesInfo();

            sesInfo.DAL.NotificationMentionsDb.UpdateRead(mentionId, false);

            // Return result
            return Ok();
        }

        #endregion

        /// <summary>
        /// A non-empty UserId takes precedence over OrganizationId. For example, UserId "abc" with
        /// OrganizationId 5 looks up only the user, and if GetUser gives null the deleted-user text
        /// is used. With neither set, the empty string is returned.
        /// </summary>
        private static string getDisplayName(ISesInfo sesInfo, NotificationComment notification)
        {
            string displayName = "";   // name or language dependent explanatory text
            if (!string.IsNullOrEmpty(notification.UserId))
            {
                var user = sesInfo.DAL.Users.GetUser(notification.UserId);
                displayName = user?.Name ?? LOC.TEXT(LOC.ID.POA1516 /*The user was deleted*/);
            }                
            else if (notification.OrganizationId.HasValue)
            {
                // Organizations are read from sesInfo.Cache, while users come from the DAL.
                var organization = sesInfo.Cache.Organizations.Get(notification.OrganizationId.Value);
                displayName = organization?.Name ?? LOC.TEXT(LOC.ID.POA1517 /*The organization was deleted*/);
            }     
            return displayName;
        }
 
        /// <summary>
        /// Applies the same precedence as the comment overload, using the mention's comment author
        /// fields. A user id wins over an organization id, and an empty string results when neither
        /// is present.
        /// </summary>
        private static string getDisplayName(ISesInfo sesInfo, NotificationMention mention)
        {
            string displayName = "";   // name or language dependent explanatory text
            if (!string.IsNullOrEmpty(mention.CommentUserId))
            {
                // Retrieve the user
                var commentUser = sesInfo.DAL.Users.GetUser(mention.CommentUserId);
                displayName = commentUser?.Name ?? LOC.TEXT(LOC.ID.POA1516 /*The user was deleted*/);
            }
            else if (mention.CommentOrganizationId.HasValue)
            {
                var commentOrg = sesInfo.Cache.Organizations.Get(mention.CommentOrganizationId.Value);
                displayName = commentOrg?.Name ?? LOC.TEXT(LOC.ID.POA1517 /*The organization was deleted*/);
            }
            return displayName;
        }
    }
}
