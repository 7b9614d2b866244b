using System;
using System.Collections.Generic;

namespace Renraro.Model
{
    /// <summary>
    /// A comment on an item's feature, by a user or an organization, mentioning users and organizations
    /// </summary>
    public class NotificationComment
    {
        public int Id { get; set; }

        public int ItemId { get; set; }

        public int FeatureId { get; set; }

        public string DataLanguage { get; set; }

        public string Text { get; set; }

        public string UserId { get; set; }

        public int? OrganizationId { get; set; }

        public DateTime Created { get; set; }

        public DateTime? Modified { get; set; }

        public List<string> MentionedUserIds { get; set; } = new List<string>();

        public List<int> MentionedOrganizationIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// A mention of a user or an organization in a comment
    /// </summary>
    public class NotificationMention
    {
        public int Id { get; set; }

        public int CommentId { get; set; }

        public int ItemId { get; set; }

        public int FeatureId { get; set; }

        public string Text { get; set; }

        public string UserId { get; set; }

        public int? OrganizationId { get; set; }

        public string CommentUserId { get; set; }

        public int? CommentOrganizationId { get; set; }

        public bool IsRead { get; set; }

        public DateTime Created { get; set; }
    }

    public enum NotificationMentionReadStatus
    {
        Unread,
        Read,
    }
}
