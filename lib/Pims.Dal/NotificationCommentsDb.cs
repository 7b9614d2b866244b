/*
 * Stores comments on item features in NotificationComments and attaches to each comment the users
 * and organizations that it mentions, taken from NotificationMentions. read maps a comment row,
 * and withMentions runs one more query per comment to fill the two mention lists. Reading N
 * comments therefore runs N + 1 queries.
 */
using Renraro.Data;
using Renraro.Lib.Exceptions;
using Renraro.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Pims.Dal
{
    /// <summary>
    /// The comments on items, with the users and organizations they mention
    /// </summary>
    public class NotificationCommentsDb : Db
    {
        public NotificationCommentsDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// Ordered by Created, with ties broken by Id. Because Select is deferred, the mention
        /// queries run each time the result is enumerated.
        /// </summary>
        public IEnumerable<NotificationComment> GetAllItemComments(int itemId) =>
            Query("select * from NotificationComments where ItemId = @p0 order by Created, Id", read, itemId).Select(withMentions);

        /// <summary>
        /// An unknown id throws NotFoundException rather than returning null.
        /// </summary>
        public NotificationComment Get(int notificationId) =>
            Query("select * from NotificationComments where Id = @p0", read, notificationId).Select(withMentions).FirstOrDefault()
            ?? throw new NotFoundException($"The comment {notificationId} does not exist.");

        /// <summary>
        /// Returns the int from Insert. Mentions are not written here;
        /// NotificationMentionsDb.SetMentions writes them.
        /// </summary>
        public int Insert(NotificationComment comment) =>
            Insert("insert into NotificationComments (ItemId, FeatureId, DataLanguage, Text, UserId, OrganizationId, Created) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                comment.ItemId, comment.FeatureId, comment.DataLanguage, comment.Text, comment.UserId, comment.OrganizationId, comment.Created);

        /// <summary>
        /// Sets Modified to the current UTC time and leaves Created unchanged.
        /// </summary>
        public void UpdateText(int notificationId, string text) =>
            Execute("update NotificationComments set Text = @p1, Modified = @p2 where Id = @p0", notificationId, text, DateTime.UtcNow);

        /// <summary>
        /// The comment's mentions are deleted first, then the comment itself.
        /// </summary>
        public void Delete(int notificationId) =>
            Execute("delete from NotificationMentions where CommentId = @p0; delete from NotificationComments where Id = @p0", notificationId);

        private NotificationComment withMentions(NotificationComment comment)
        {
            // Rows come in Id order. A row with a user id adds to the user list and a row with an
            // organization id adds to the organization list, so a row with both adds to both
            // lists.
            var mentions = Query("select UserId, OrganizationId from NotificationMentions where CommentId = @p0 order by Id",
                r => (UserId: r["UserId"] as string, OrganizationId: r["OrganizationId"] as long?), comment.Id);
            comment.MentionedUserIds = mentions.Where(m => m.UserId != null).Select(m => m.UserId).ToList();
            comment.MentionedOrganizationIds = mentions.Where(m => m.OrganizationId != null).Select(m => (int)m.OrganizationId).ToList();
            return comment;
        }

        /// <summary>
        /// OrganizationId is read as long? and narrowed to int; any other stored type yields null.
        /// Modified stays null until the text is updated.
        /// </summary>
        private static NotificationComment read(IDataRecord r) => new NotificationComment
        {
            Id = Convert.ToInt32(r["Id"]),
            ItemId = Convert.ToInt32(r["ItemId"]),
            FeatureId = Convert.ToInt32(r["FeatureId"]),
            DataLanguage = r["DataLanguage"] as string,
            Text = r["Text"] as string,
            UserId = r["UserId"] as string,
            OrganizationId = (int?)(r["OrganizationId"] as long?),
            Created = (DateTime)r["Created"],
            Modified = r["Modified"] as DateTime?,
        };
    }
}
