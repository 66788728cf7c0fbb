/*
 * Sends comment create, delete and list requests for tasks, decisions and meeting topics through
 * the inherited PostRequest and GetRequest helpers. Saving and removing pick an endpoint by
 * checking the comment's TaskId, then DecisionId, and otherwise use the topic endpoint.
 * SaveComment posts a trimmed dynamic copy built by CreateDynamicComment, while RemoveComment
 * posts the model itself. The three list methods reject a null id, fetch by that id, and cache
 * each non-null list under a key that embeds the id. A missing or non-OK response is not thrown:
 * the methods return null or false unless the status is 200 OK.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Threading.Tasks;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Comment;
using Xamarin.Forms;

namespace MinoVan.Client.App.Services
{
    public class CommentService : MinoVanService
    {
        /// <summary>
        /// Resolved once in the constructor through the Xamarin.Forms DependencyService.
        /// </summary>
        IPreferencesService _preferencesService;

        /// <summary>
        /// Set once at construction from the preferences service, so a later change to the setting
        /// is not seen by an existing instance.
        /// </summary>
        int _cachedDataDaysExpireIn;

        string _saveTaskCommentUrl = $"/api/1.2.0/Comments/SaveTaskComment";
        string _deleteTaskCommentUrl = $"/api/1.2.0/Comments/DeleteTaskComment";
        /// <summary>
        /// The query value is left open because the get methods append the id directly, so a task
        /// id g yields /api/1.2.0/Comments/GetTaskComments?taskId=g.
        /// </summary>
        string _getTaskCommentsUrl = $"/api/1.2.0/Comments/GetTaskComments?taskId=";

        string _saveDecisionCommentUrl = $"/api/1.2.0/Comments/SaveDecisionComment";
        string _deleteDecisionCommentUrl = $"/api/1.2.0/Comments/DeleteDecisionComment";
        string _getDecisionCommentsUrl = $"/api/1.2.0/Comments/GetDecisionComments?decisionId=";

        string _saveTopicCommentUrl = $"/api/1.2.0/Comments/SaveTopicComment";
        string _deleteTopicCommentUrl = $"/api/1.2.0/Comments/DeleteTopicComment";
        string _getTopicCommentsUrl = $"/api/1.2.0/Comments/GetTopicComments?meetingId=";

        /// <summary>
        /// Overwritten by SaveComment and RemoveComment on each call, just before the request that
        /// uses them.
        /// </summary>
        string saveCommentUrl = "";
        string deleteCommentUrl = "";

        public CommentService()
        {

            _preferencesService = DependencyService.Resolve<IPreferencesService>();

            // Reads the days value stored under the CachedDataExpireIn key for the current login
            // user's email.
            _cachedDataDaysExpireIn = _preferencesService.GetCachedDays("CachedDataExpireIn", MinoVanContext.Instance.GetLoginUserEmail);

        }

        /// <summary>
        /// Routes by parent id in the order task, decision, then topic, so a comment with none of
        /// those ids still goes to the topic endpoint. Returns the server's saved comment only on
        /// 200 OK with a non-null body, and null otherwise.
        /// </summary>
        public async Task<MinoVanComment> SaveComment(MinoVanComment currentComment)
        {
            MinoVanComment retVal = null;

            if (currentComment.TaskId.HasValue)
            {
                saveCommentUrl = _saveTaskCommentUrl;
            }
            else if (currentComment.DecisionId.HasValue)
            {
                saveCommentUrl = _saveDecisionCommentUrl;
            }
            else
            {
                saveCommentUrl = _saveTopicCommentUrl;
            }

            // The dynamic copy is posted instead of currentComment so that only the listed fields
            // and a single parent id are sent.
            var commentToSend = this.CreateDynamicComment(currentComment);

            ApiResult<MinoVanComment> resultData = await PostRequest<MinoVanComment>(new PostRequestValues(saveCommentUrl, commentToSend));

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;

                if (retVal != null)
                {
                }
                else
                {
                    //Error!!
                }
            }
            else
            {
                //Error!!!
            }

            return retVal;
        }

        /// <summary>
        /// An ExpandoObject has a property only once it is assigned, so the result carries Comment,
        /// CommentType, SharedWith, ShareType and RelatedToId, plus at most one parent id. For
        /// example, a comment with both TaskId and DecisionId set gets only TaskId.
        /// </summary>
        private dynamic CreateDynamicComment(MinoVanComment comment)
        {
            dynamic commentDynamic = new ExpandoObject();
            commentDynamic.Comment = comment.Comment;
            commentDynamic.CommentType = comment.CommentType;
            commentDynamic.SharedWith = comment.SharedWith;
            commentDynamic.ShareType = comment.ShareType;


            commentDynamic.RelatedToId = comment.RelatedToId;

            if (comment.RelatedToId.HasValue)
                commentDynamic.RelatedToId = comment.RelatedToId;

            // Only one parent id is sent, checked task first, then decision, then topic, the same
            // order SaveComment uses to pick its URL.
            if (comment.TaskId.HasValue)
                commentDynamic.TaskId = comment.TaskId;
            else if(comment.DecisionId.HasValue)
                commentDynamic.DecisionId = comment.DecisionId;
            else if(comment.TopicId.HasValue)
                commentDynamic.TopicId = comment.TopicId;

            return commentDynamic;
        }


        /// <summary>
        /// Chooses the delete endpoint with the same task, decision, topic order as SaveComment,
        /// but posts the whole comment model. The response body is ignored, and only a 200 OK
        /// status makes the result true.
        /// </summary>
        public async Task<bool> RemoveComment(MinoVanComment currentComment)
        {
            bool retVal = false;

            if (currentComment.TaskId.HasValue)
            {
                deleteCommentUrl = _deleteTaskCommentUrl;
            }
            else if (currentComment.DecisionId.HasValue)
            {
                deleteCommentUrl = _deleteDecisionCommentUrl;
            }
            else
            {
                deleteCommentUrl = _deleteTopicCommentUrl;
            }

            ApiResult<MinoVanComment> resultData = await PostRequest<MinoVanComment>(new PostRequestValues(deleteCommentUrl, currentComment));

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = true;
            }
            else
            {
                //Error!!!
            }

            return retVal;
        }

        /// <summary>
        /// This method and the two below share one shape. Each throws ArgumentNullException for a
        /// missing id, sends a GET for the list, and caches the list when the status is 200 OK and
        /// the body is non-null. In every other case it returns null so the caller decides what to
        /// do.
        /// </summary>
        public async Task<IEnumerable<MinoVanComment>> GetAllTopicCommentOnMeetingByMeetingId(Guid? meetingId)
        {
            List<MinoVanComment> retVal = null;

            if (!meetingId.HasValue)
                throw new ArgumentNullException("meetingId");

            // The URL contains no placeholder for string.Format to fill, so the result is the
            // constant with the meeting Guid appended.
            string url = $"{string.Format(_getTopicCommentsUrl, "1.2.0")}{meetingId.ToString()}";

            ApiResult<List<MinoVanComment>> resultData = await GetRequest<List<MinoVanComment>>(url);

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;

                if (retVal != null)
                {

                    // Each meeting's list gets its own key,
                    // All_Topic_Comments_OnMeeting_By_MeetingId_ followed by the Guid.
                    CacheHelper.Add<List<MinoVanComment>>($"All_Topic_Comments_OnMeeting_By_MeetingId_{meetingId}", retVal);
                }
                else
                {
                    //Let caller handle
                }
            }
            else
            {
                //Error!!
            }

            return retVal;
        }

        public async Task<IEnumerable<MinoVanComment>> GetAllCommentsOnTaskByTaskId(Guid? taskId)
        {
            List<MinoVanComment> retVal = null;

            if (!taskId.HasValue)
                throw new ArgumentNullException("taskId");

            string url = $"{string.Format(_getTaskCommentsUrl, "1.2.0")}{taskId.ToString()}";

            ApiResult<List<MinoVanComment>> resultData = await GetRequest<List<MinoVanComment>>(url);

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;

                if (retVal != null)
                {

                    // Keyed per task id, in the same way as the topic and decision caches.
                    CacheHelper.Add<List<MinoVanComment>>($"All_Comments_OnTask_ByTaskId_{taskId}", retVal);
                }
                else
                {
                    //Let caller handle
                }
            }
            else
            {
                //Error!!
            }

            return retVal;
        }

        public async Task<IEnumerable<MinoVanComment>> GetAllCommentsOnDecsionByDecsionId(Guid? decsionId)
        {
            List<MinoVanComment> retVal = null;

            if (!decsionId.HasValue)
                throw new ArgumentNullException("decsionId");

            string url = $"{string.Format(_getDecisionCommentsUrl, "1.2.0")}{decsionId.ToString()}";

            ApiResult<List<MinoVanComment>> resultData = await GetRequest<List<MinoVanComment>>(url);

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                retVal = resultData.Result;

                if (retVal != null)
                {

                    // Keyed per decision id, so lists for different decisions stay apart.
                    CacheHelper.Add<List<MinoVanComment>>($"All_Comments_OnDecsion_ByDecsionId_{decsionId}", retVal);
                }
                else
                {
                    //Let caller handle
                }
            }
            else
            {
                //Error!!
            }

            return retVal;
        }
    }
}
