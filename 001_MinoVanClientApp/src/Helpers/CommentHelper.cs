/*
 * Keeps meeting comments in local cache lists and a shared queue of pending changes, then replays
 * that queue against the server. Each comment lives in one list, keyed by its task id, its
 * decision id or, for topic comments, the current meeting's id. AddComment, UpdateComment and
 * DeleteComment only touch the cache: they edit the scope list and record the comment in the
 * "CommentChanges" queue. SyncComments runs only while online. It sends queued deletions first and
 * then unsaved comments, writes server results back into the scope lists and drops each accepted
 * entry from the queue; rejected entries stay for the next run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Comment;
using MinoVan.Client.App.Services;
using MinoVan.Models.Shared.Enums;

namespace MinoVan.Client.App.Helpers
{
    public class CommentHelper
    {
        #region fields
        /// <summary>
        /// Used only by SyncComments for the server calls; created once per helper in the
        /// constructor.
        /// </summary>
        CommentService commentService;
        #endregion

        #region ctor
        /// <summary>
        /// CommentHelper
        /// </summary>
        public CommentHelper()
        {
            this.commentService = new CommentService();
        }
        #endregion

        #region public
        /// <summary>
        /// Asks the user to confirm before deleting, and a null comment returns false without any
        /// prompt. The result reflects only the confirmation, because the server is not contacted
        /// here.
        /// </summary>
        public async Task<bool> DeleteComment(MinoVanComment comment)
        {
            if (comment != null)
            {
                bool confirmed = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Localization.Localize("HEADER_CONFIRM"),
                  Localization.Localize("DELETING_COMMENT"), Localization.Localize("BUTTON_OK"), Localization.Localize("BUTTON_CANCEL"));

                if (confirmed)
                {
                    this.RemoveCommentsLocal(comment);
                    return true;
                }
                return false;
            }
            return false;
        }

        private void RemoveCommentsLocal(MinoVanComment commentToDelete)
        {
            string localName = this.GetLocalName(commentToDelete);

            // When the scope list has expired in the cache, nothing is changed: neither the list
            // nor the queue.
            if (!CacheHelper.IsExpired(localName))
            {
                var commentsFromCache = CacheHelper.Get<List<MinoVanComment>>(localName, new List<MinoVanComment>());

                // A comment that already has a server Id stays in the list and is only stamped
                // with a UTC Deleted time, so SyncComments can send the removal later.
                if (commentToDelete.Id != null)
                {
                    var commentToUpdate = commentsFromCache.FirstOrDefault(c => c.Id == commentToDelete.Id);

                    commentToUpdate.Deleted = DateTime.UtcNow;
                    this.AddToChangesList(commentToUpdate);
                }
                else //remove locally when a new was added which wasn't synced to server
                {
                    // This comment never reached the server, so it is dropped from both the list
                    // and the queue and leaves nothing for SyncComments to do.
                    commentsFromCache = commentsFromCache.Where(c => c.LocalIdentifier != commentToDelete.LocalIdentifier).ToList();
                    RemoveFromChangesList(commentToDelete.LocalIdentifier);
                }

                CacheHelper.Add(localName, commentsFromCache);
            }

        }

        /// <summary>
        /// Chooses the cache key from CommentType. Task and decision comments are keyed by their
        /// own id, topic comments by the current meeting's id rather than TopicId, and any other
        /// type yields an empty key. The same key texts, spelling included, appear in
        /// GetAllLocalComments and SaveAllLocalComments and must stay identical.
        /// </summary>
        private string GetLocalName(MinoVanComment commentToDelete)
        {
            var localName = "";
            switch (commentToDelete.CommentType)
            {
                case CommentType.Task:
                    localName = $"All_Comments_OnTask_ByTaskId_{commentToDelete.TaskId}";
                    break;
                case CommentType.Decision:
                    localName = $"All_Comments_OnDecsion_ByDecsionId_{commentToDelete.DecisionId}";
                    break;
                case CommentType.Topic:
                    localName = $"All_Topic_Comments_OnMeeting_By_MeetingId_{MinoVanContext.Instance.CurrentMeeting.Id}";
                    break;
            }
            return localName;
        }

        /// <summary>
        /// The queue holds at most one entry per LocalIdentifier. Any older entry is removed before
        /// the new one is appended, so the latest state of a comment is what gets synced.
        /// </summary>
        private void AddToChangesList(MinoVanComment comment)
        {
            var changesComment = CacheHelper.Get<List<MinoVanComment>>("CommentChanges", new List<MinoVanComment>());
            changesComment = changesComment.Where(c => c.LocalIdentifier != comment.LocalIdentifier).ToList();
            changesComment.Add(comment);
            CacheHelper.Add("CommentChanges", changesComment);
        }

        /// <summary>
        /// Removes every entry with that LocalIdentifier. An unknown id leaves the queue unchanged,
        /// but it is still written back.
        /// </summary>
        private void RemoveFromChangesList(Guid localIdentifierId)
        {
            var changesComment = CacheHelper.Get<List<MinoVanComment>>("CommentChanges", new List<MinoVanComment>());
            changesComment = changesComment.Where(c => c.LocalIdentifier != localIdentifierId).ToList();
            CacheHelper.Add("CommentChanges", changesComment);
        }

        public void AddComment(string commentText, ShareType shareType, CommentType commentType, Guid? topicId = null,
                              Guid? decisionId = null, Guid? taskId = null)
        {
            // A null Id marks the comment as not yet on the server. The fresh LocalIdentifier
            // later links the server reply back to this cache entry.
            MinoVanComment commentToAdd = new MinoVanComment
            {
                Id = null,
                Comment = this.StripHTML(commentText),
                CommentType = commentType,
                ShareType = shareType,
                SharedWith = new List<User>(),
                TopicId = topicId,
                DecisionId = decisionId,
                TaskId = taskId,
                RelatedToId = null,
                Created = DateTime.UtcNow,
                LocalIdentifier = Guid.NewGuid(),
                User = new CommentUser
                {
                    Emailaddress = MinoVanContext.Instance.GetLoginUserEmail,
                    Name = MinoVanContext.Instance.GetLoginUserName

                }
            };

            this.SaveCommentLocal(commentToAdd);

        }

        public void UpdateComment(string commentText, ShareType shareType, MinoVanComment CommentToUpdate)
        {
            // Updating is a delete plus an add: the old comment is marked deleted, or dropped if
            // it was never synced, and a new unsynced comment takes its place.
            this.RemoveCommentsLocal(CommentToUpdate);
            // RelatedToId points back to the first server comment. Editing server comment X gives
            // RelatedToId X, and editing that unsynced edit again keeps X because its own
            // RelatedToId is already set. Created and User carry over from the old comment.
            MinoVanComment commentToAdd = new MinoVanComment
            {
                Id = null,
                Comment = this.StripHTML(commentText),
                CommentType = CommentToUpdate.CommentType,
                ShareType = shareType,
                SharedWith = new List<User>(),
                TopicId = CommentToUpdate.TopicId,
                DecisionId = CommentToUpdate.DecisionId,
                TaskId = CommentToUpdate.TaskId,
                RelatedToId = CommentToUpdate.RelatedToId != null ? CommentToUpdate.RelatedToId : CommentToUpdate.Id,
                LocalIdentifier = Guid.NewGuid(),
                Created = CommentToUpdate.Created,
                User = CommentToUpdate.User
            };

            this.SaveCommentLocal(commentToAdd);

        }
        #endregion

        #region public async

        /// <summary>
        /// SyncComments
        /// </summary>
        /// <returns></returns>
        public async Task SyncComments()
        {
            // Does nothing when there is no connection or offline mode is on, which leaves the
            // queue for a later call.
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                var allChanges = CacheHelper.Get<List<MinoVanComment>>("CommentChanges", new List<MinoVanComment>());
                if ((allChanges != null) && (allChanges.Count != 0))
                {
                    #region removing comments from server

                    // Takes entries stamped Deleted that the server has not yet confirmed. A
                    // failed server call leaves the entry queued, so it is retried on the next
                    // run.
                    var localDeletedComments = allChanges
                        .Where(comment => comment.Deleted.HasValue && !comment.DeletedOnServer)
                        .ToList();

                    if (localDeletedComments.Count != 0)
                    {
                        foreach (var commentToDelete in localDeletedComments)
                        {
                            bool success = await this.commentService.RemoveComment(commentToDelete);
                            if (success)
                            {
                                // The server confirmed the removal, so the scope list's entry is
                                // flagged DeletedOnServer and the comment leaves both the
                                // in-memory and the cached queue.
                                var allLocalComments = this.GetAllLocalComments(commentToDelete);
                                var localItem = allLocalComments.FirstOrDefault(c => c.Id.HasValue && c.Id == commentToDelete.Id);
                                if (localItem != null) localItem.DeletedOnServer = true;
                                this.SaveAllLocalComments(allLocalComments);
                                allChanges.Remove(commentToDelete);
                                this.RemoveFromChangesList(commentToDelete.LocalIdentifier);
                            }

                        }
                    }

                    #endregion

                    #region saving comments on server

                    // Unsynced comments have no Id. Entries queued by a deletion always carry an
                    // Id, so they never reach this pass.
                    var localNewComments = allChanges.Where(comment => comment.Id == null).ToList();
                    if (localNewComments.Count != 0)
                    {
                        foreach (var commentToAdd in localNewComments)
                        {
                            var savedCommentOnServer = await this.commentService.SaveComment(commentToAdd);
                            var allLocalComments = this.GetAllLocalComments(commentToAdd);
                            if (savedCommentOnServer != null)
                            {
                                // Only a non-empty server Id counts as success; on a null or empty
                                // reply the entry stays queued. The local entry, found by
                                // LocalIdentifier, takes the server Id, so a later delete goes
                                // through the server path.
                                if (savedCommentOnServer.Id.HasValue && savedCommentOnServer.Id.Value != Guid.Empty &&
                                    allLocalComments != null)
                                {
                                    var localComment = allLocalComments.FirstOrDefault(c => c.LocalIdentifier == commentToAdd.LocalIdentifier);
                                    if (localComment != null)
                                    {

                                        localComment.Id = savedCommentOnServer.Id;
                                    }
                                    this.SaveAllLocalComments(allLocalComments);
                                    allChanges.Remove(commentToAdd);
                                    this.RemoveFromChangesList(commentToAdd.LocalIdentifier);
                                }

                            }
                        }
                    }

                    #endregion

                    // Each accepted entry was removed from the cached changes list above; anything
                    // else stays queued.
                }
            }
        }

        #endregion

        #region private
        /// <summary>
        /// Picks the key from TaskId, then DecisionId, then the current meeting, whereas
        /// GetLocalName goes by CommentType. A missing list comes back empty.
        /// </summary>
        public List<MinoVanComment> GetAllLocalComments(MinoVanComment comment)
        {
            List<MinoVanComment> savedCacheComments;
            if (comment.TaskId.HasValue)
            {
                savedCacheComments = CacheHelper.Get<List<MinoVanComment>>(
                    $"All_Comments_OnTask_ByTaskId_{comment.TaskId}", new List<MinoVanComment>());
            }
            else if (comment.DecisionId.HasValue)
            {
                savedCacheComments = CacheHelper.Get<List<MinoVanComment>>(
                    $"All_Comments_OnDecsion_ByDecsionId_{comment.DecisionId}", new List<MinoVanComment>());
            }
            else
            {
                savedCacheComments = CacheHelper.Get<List<MinoVanComment>>(
                    $"All_Topic_Comments_OnMeeting_By_MeetingId_{MinoVanContext.Instance.CurrentMeeting.Id}",
                    new List<MinoVanComment>());
            }

            return savedCacheComments;
        }

        public void SaveAllLocalComments(List<MinoVanComment> saveAllLocalComments)
        {
            // An empty list is not written at all. The key comes from the first element alone, so
            // every entry in the list must belong to the same scope.
            if (saveAllLocalComments.Count == 0) return;
            if (saveAllLocalComments.FirstOrDefault().TaskId != null)
            {
                CacheHelper.Add(
                    $"All_Comments_OnTask_ByTaskId_{saveAllLocalComments.FirstOrDefault().TaskId}",
                    saveAllLocalComments);
            }
            else if (saveAllLocalComments.FirstOrDefault().DecisionId != null)
            {
                CacheHelper.Add(
                    $"All_Comments_OnDecsion_ByDecsionId_{saveAllLocalComments.FirstOrDefault().DecisionId}",
                    saveAllLocalComments);
            }
            else
            {
                CacheHelper.Add(
                    $"All_Topic_Comments_OnMeeting_By_MeetingId_{MinoVanContext.Instance.CurrentMeeting.Id}",
                    saveAllLocalComments);
            }
        }

        private string StripHTML(string input)
        {
            // Removes each shortest run from '<' to the next '>', newlines included, so "Hi
            // <b>there</b>" becomes "Hi there". A null input makes Regex.Replace throw.
            return Regex.Replace(input, "<(?:.|\n)*?>", string.Empty);
        }

        private void SaveCommentLocal(MinoVanComment comment)
        {
            var localName = this.GetLocalName(comment);

            var currentCachedItems = CacheHelper.Get<List<MinoVanComment>>(localName, new List<MinoVanComment>());

            currentCachedItems.Add(comment);

            // Queuing the comment here is what makes SyncComments send it to the server.
            this.AddToChangesList(comment);

            CacheHelper.Add(localName, currentCachedItems);
        }


        #endregion
    }
}
