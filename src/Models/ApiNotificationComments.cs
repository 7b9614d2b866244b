/*
 * Request and response shapes for item comments and mentions. ApiItemNotificationComment carries a
 * new comment and turns it into a NotificationComment using an item, feature and language given by
 * the caller. ApiNotificationComment adds the stored fields and a display name, reuses that
 * conversion, and then sets its own Id. Mentions and mentionable users are read-only copies built
 * from model objects plus a name supplied by the caller.
 */
using Renraro.Model;
using System;
using System.Collections.Generic;

namespace Renraro.ClientAPI.Models
{
    /// <summary>
    /// A new comment on an item, with the users and organizations it mentions
    /// </summary>
    public class ApiItemNotificationComment
    {
        public string Text { get; set; }

        public List<string> MentionedUserIds { get; set; } = new List<string>();

        public List<int> MentionedOrganizationIds { get; set; } = new List<int>();

        /// <summary>
        /// UserId, OrganizationId, Created and Modified are not set here, so the result has their
        /// defaults. The mention lists are handed over as the same references, not copied.
        /// </summary>
        public NotificationComment ToModel(int itemId, int featureId, string dataLanguage) => new NotificationComment
        {
            ItemId = itemId,
            FeatureId = featureId,
            DataLanguage = dataLanguage,
            Text = Text,
            MentionedUserIds = MentionedUserIds,
            MentionedOrganizationIds = MentionedOrganizationIds,
        };
    }

    /// <summary>
    /// A comment on an item, with the name of who wrote it
    /// </summary>
    public class ApiNotificationComment : ApiItemNotificationComment
    {
        public ApiNotificationComment()
        {
        }

        /// <summary>
        /// Text and the mention lists replace the base's initial values, so a null list in the
        /// model becomes null here too.
        /// </summary>
        public ApiNotificationComment(NotificationComment notification, string displayName)
        {
            Id = notification.Id;
            ItemId = notification.ItemId;
            FeatureId = notification.FeatureId;
            DataLanguage = notification.DataLanguage;
            Text = notification.Text;
            UserId = notification.UserId;
            OrganizationId = notification.OrganizationId;
            DisplayName = displayName;
            Created = notification.Created;
            Modified = notification.Modified;
            MentionedUserIds = notification.MentionedUserIds;
            MentionedOrganizationIds = notification.MentionedOrganizationIds;
        }

        public int Id { get; set; }

        public int ItemId { get; set; }

        public int FeatureId { get; set; }

        public string DataLanguage { get; set; }

        public string UserId { get; set; }

        public int? OrganizationId { get; set; }

        public string DisplayName { get; set; }

        public DateTime Created { get; set; }

        public DateTime? Modified { get; set; }

        /// <summary>
        /// Calls the inherited three-argument conversion with this object's own ItemId, FeatureId
        /// and DataLanguage, then adds Id, which that conversion leaves at 0. UserId,
        /// OrganizationId and the dates are still not carried over.
        /// </summary>
        public NotificationComment ToModel()
        {
            var notification = ToModel(ItemId, FeatureId, DataLanguage);
            notification.Id = Id;
            return notification;
        }
    }

    /// <summary>
    /// A mention of a user in a comment, with the name of who wrote the comment
    /// </summary>
    public class ApiNotificationMention
    {
        /// <summary>
        /// The mention's OrganizationId and the comment author fields are not copied; DisplayName
        /// comes from the caller.
        /// </summary>
        public ApiNotificationMention(NotificationMention mention, string displayName)
        {
            Id = mention.Id;
            CommentId = mention.CommentId;
            ItemId = mention.ItemId;
            FeatureId = mention.FeatureId;
            Text = mention.Text;
            UserId = mention.UserId;
            DisplayName = displayName;
            IsRead = mention.IsRead;
            Created = mention.Created;
        }

        public int Id { get; }

        public int CommentId { get; }

        public int ItemId { get; }

        public int FeatureId { get; }

        public string Text { get; }

        public string UserId { get; }

        public string DisplayName { get; }

        public bool IsRead { get; }

        public DateTime Created { get; }
    }

    /// <summary>
    /// A user that can be mentioned
    /// </summary>
    public class ApiNotificationMentionUser
    {
        /// <summary>
        /// Only the id and name are exposed; the user's language is left out.
        /// </summary>
        public ApiNotificationMentionUser(User user)
        {
            UserId = user.UserId;
            Name = user.Name;
        }

        public string UserId { get; }

        public string Name { get; }
    }
}
