using Pims;
using Renraro.Model;
using System;

namespace Renraro.Logic.NotificationsLogic
{
    /// <summary>
    /// Comments on items by the session's user, and the mentions they make
    /// </summary>
    public static class NotificationMentionsLogic
    {
        public static NotificationComment CreateItemNotificationComment(ISesInfo sesInfo, NotificationComment notification)
        {
            // Author and time come from the session and override whatever the request carried.
            notification.UserId = sesInfo.CommonUserInfo.UserId;
            notification.Created = DateTime.UtcNow;
            // Mentions are set only after the insert, since they need the new comment's id.
            var id = sesInfo.DAL.NotificationCommentsDb.Insert(notification);
            sesInfo.DAL.NotificationMentionsDb.SetMentions(id, notification.MentionedUserIds, notification.MentionedOrganizationIds);
            return sesInfo.DAL.NotificationCommentsDb.Get(id);
        }

        /// <summary>
        /// Changes the text of the user's own comment; its mentions follow the new comment
        /// </summary>
        public static NotificationComment UpdateItemNotificationComment(ISesInfo sesInfo, NotificationComment notification)
        {
            // Only the author may edit. Author and creation time stay as stored; only the text
            // changes.
            if (sesInfo.DAL.NotificationCommentsDb.Get(notification.Id).UserId != sesInfo.CommonUserInfo.UserId)
            {
                throw new UserRoleException("User is not authorized for this operation");
            }
            sesInfo.DAL.NotificationCommentsDb.UpdateText(notification.Id, notification.Text);
            // The whole new lists are passed, not a difference against the stored mentions.
            sesInfo.DAL.NotificationMentionsDb.SetMentions(notification.Id, notification.MentionedUserIds, notification.MentionedOrganizationIds);
            return sesInfo.DAL.NotificationCommentsDb.Get(notification.Id);
        }
    }

    /// <summary>
    /// A request about a comment is not valid (answered with 400)
    /// </summary>
    public class NotificationValidationException : ArgumentException
    {
        public NotificationValidationException(string message) : base(message)
        {
        }
    }
}
