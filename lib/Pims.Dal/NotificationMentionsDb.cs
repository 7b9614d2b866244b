/*
 * Keeps the mention rows of comments: which user or organization a comment mentions, when, and
 * whether the mention was read. GetAllItemMentionsForUser joins each mention with its comment and
 * filters by read state and time window, and GetItemMentionStatusForUser wraps that list with its
 * count. SetMentions brings a comment's rows in line with the given lists, and UpdateRead sets the
 * read flag of one row.
 */
using Renraro.Data;
using Renraro.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pims.Dal
{
    /// <summary>
    /// The mentions of users and organizations in comments, and whether they were read
    /// </summary>
    public class NotificationMentionsDb : Db
    {
        public NotificationMentionsDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// A null filter switches off its clause through "is null". A Read status becomes true and
        /// any other status becomes false, and the dates are converted to UTC to compare with
        /// Created, which is written with DateTime.UtcNow. Only rows whose UserId is the user
        /// match, so organization mentions are not returned. Results come newest first.
        /// </summary>
        public IEnumerable<NotificationMention> GetAllItemMentionsForUser(string userId, NotificationMentionReadStatus? status, DateTimeOffset? fromDate, DateTimeOffset? toDate) =>
            Query("select m.*, c.ItemId, c.FeatureId, c.Text, c.UserId as CommentUserId, c.OrganizationId as CommentOrganizationId from NotificationMentions m join NotificationComments c on c.Id = m.CommentId" +
                " where m.UserId = @p0 and (@p1 is null or m.IsRead = @p1) and (@p2 is null or m.Created >= @p2) and (@p3 is null or m.Created <= @p3) order by m.Created desc, m.Id desc",
                r => new NotificationMention
                {
                    Id = Convert.ToInt32(r["Id"]),
                    CommentId = Convert.ToInt32(r["CommentId"]),
                    ItemId = Convert.ToInt32(r["ItemId"]),
                    FeatureId = Convert.ToInt32(r["FeatureId"]),
                    Text = r["Text"] as string,
                    UserId = r["UserId"] as string,
                    OrganizationId = (int?)(r["OrganizationId"] as long?),
                    CommentUserId = r["CommentUserId"] as string,
                    CommentOrganizationId = (int?)(r["CommentOrganizationId"] as long?),
                    IsRead = Convert.ToBoolean(r["IsRead"]),
                    Created = (DateTime)r["Created"],
                },
                userId, status == null ? (object)null : status == NotificationMentionReadStatus.Read, fromDate?.UtcDateTime, toDate?.UtcDateTime);

        /// <summary>
        /// Makes the mentions of a comment the given ones: mentions no longer given are removed, new ones added unread
        /// </summary>
        public void SetMentions(int commentId, List<string> userIds, List<int> organizationIds)
        {
            // Read once and reused for both the deletes and the checks for existing mentions.
            var existing = Query("select Id, UserId, OrganizationId from NotificationMentions where CommentId = @p0",
                r => (Id: Convert.ToInt32(r["Id"]), UserId: r["UserId"] as string, OrganizationId: (int?)(r["OrganizationId"] as long?)), commentId);
            // A row is kept when its user is still listed or its organization is. A null
            // OrganizationId is compared as 0.
            foreach (var mention in existing.Where(m => !userIds.Contains(m.UserId) && !organizationIds.Contains(m.OrganizationId ?? 0)))
            {
                Execute("delete from NotificationMentions where Id = @p0", mention.Id);
            }
            // Distinct adds one row per id. Users already mentioned keep their existing row and
            // its read state.
            foreach (var userId in userIds.Distinct().Where(id => !existing.Any(m => m.UserId == id)))
            {
                // New mentions start unread and are stamped with the current UTC time.
                Execute("insert into NotificationMentions (CommentId, UserId, IsRead, Created) values (@p0, @p1, 0, @p2)", commentId, userId, DateTime.UtcNow);
            }
            // Same as for users: each new organization id gets one unread row, and existing ones
            // are left untouched.
            foreach (var organizationId in organizationIds.Distinct().Where(id => !existing.Any(m => m.OrganizationId == id)))
            {
                Execute("insert into NotificationMentions (CommentId, OrganizationId, IsRead, Created) values (@p0, @p1, 0, @p2)", commentId, organizationId, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// The mentions of the user made in the window
        /// </summary>
        public NotificationMentionStatus GetItemMentionStatusForUser(string userId, DateTimeOffset fromDate, DateTimeOffset toDate)
        {
            // A null status counts read and unread mentions alike.
            var mentions = GetAllItemMentionsForUser(userId, null, fromDate, toDate).ToList();
            return new NotificationMentionStatus { Count = mentions.Count, Mentions = mentions };
        }

        /// <summary>
        /// Changes one mention by its Id. An unknown id updates no row and raises no error.
        /// </summary>
        public void UpdateRead(int mentionId, bool read) => Execute("update NotificationMentions set IsRead = @p1 where Id = @p0", mentionId, read);
    }
}
