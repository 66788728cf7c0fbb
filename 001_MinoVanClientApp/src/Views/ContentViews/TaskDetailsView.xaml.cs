/*
 * Posts a comment on the task bound to this view when the comment editor completes. The text is
 * taken from the editor, the editor is cleared, and the send runs on the main thread. The first
 * logged-in account in local storage supplies the server URL for a REST client, and the current
 * member supplies the comment's author fields. After the server stores the comment, shared
 * comments notify the team's tagged members, pending file ids on the main page's task view model
 * are converted into comments, and the result is broadcast through MessagingCenter.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Services.RestService;
using MinoVan.Client.App.Services.StorageService;
using MinoVan.Client.App.ViewModels;
using MinoVan.Models.Shared.Comments.Dtos;
using MinoVan.Models.Shared.Files.Dtos;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class TaskDetailsView : ContentView
    {
        public TaskDetailsView()
        {
            InitializeComponent();

            // Every Completed event of the editor from now on triggers a comment post.
            EditorComment.Completed += OnCommentReceived;
        }

        /// <summary>
        /// Builds a label template bound to the item's Name, coloured by the BlackMinoVan resource;
        /// the cast throws if that resource is missing or not a Color.
        /// </summary>
        private DataTemplate CreateNameTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    TextColor = (Color)Application.Current.Resources["BlackMinoVan"]
                };

                label.SetBinding(Label.TextProperty, "Name");

                return label;
            });
        }

        private void OnCommentReceived(object sender, EventArgs e)
        {
            // Only null is rejected here, so an empty message still goes on to be posted.
            if (EditorComment.Text is null)
            {
                return;
            }

            var editor = (Editor)sender;

            var message = editor.Text;

            // The text is cleared before the asynchronous send, so the editor is ready again; the
            // message survives in the local variable.
            editor.Text = null;

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // A null switch state counts as not shared, so such comments are sent as
                    // private.
                    await AddComment(message, SharedCommentSwitch.IsOn ?? false);
                }
                catch (Exception exception)
                {
                    // Failures only reach debug output, and the cleared text is not restored.
                    Debug.WriteLine(exception);
                }
            });
        }

        private async Task AddComment(string message, bool shared)
        {
            if (message is null)
            {
                return;
            }

            // A direct cast, so a binding context of another type throws instead of yielding null.
            var taskParent = (TaskCardViewModel)BindingContext;

            var loggedInMember = await GetCurrentLoggedInMember();

            if (loggedInMember is null)
            {
                return;
            }

            // IsPrivate is the inverse of the switch. For example, "Ana" and "Lee" give "Ana Lee"
            // as CreatedByName.
            var dto = new CreateCommentRequestDto()
            {
                CreatedByName = $"{loggedInMember.FirstName} {loggedInMember.LastName}",
                CreatedBy = loggedInMember.Id, Message = message,
                IsPrivate = !shared,
                ReferenceId = taskParent.Task.Id,
                TeamReference = taskParent.Task.TeamReference
            };

            await SendAndEmbedComment(dto);
        }

        private async Task<Member> GetCurrentLoggedInMember()
        {
            var userDataStore = new LocalDataStore<UserAccount>();

            var request = await userDataStore.GetItemsAsync();

            request = request.Where(user => user.IsLoggedIn).ToList();

            if (request.Any() is false)
            {
                return null;
            }

            // With several logged-in accounts, the first one stored is used.
            var userInfo = request.FirstOrDefault();

            var restService = RestService.For<IListRestService>(userInfo.ServerUrl);

            var memberRequest = restService.GetLoggedInMemberAsync();

            return await memberRequest;
        }

        private static async Task SendAndEmbedComment(CreateCommentRequestDto dto)
        {
            try
            {
                var userDataStore = new LocalDataStore<UserAccount>();

                var request = await userDataStore.GetItemsAsync();

                request = request.Where(user => user.IsLoggedIn).ToList();


                if (request.Any() is false)
                {
                    return;
                }

                var userInfo = request.FirstOrDefault();

                var restService = RestService.For<IListRestService>(userInfo.ServerUrl);

                var result = await restService.AddCommentAsync(dto);

                // Only shared comments notify users, using the values of the team's TaggedMembers.
                if (dto.IsPrivate is false)
                {
                    var listRestService = RestService.For<IListRestService>(userInfo.ServerUrl);

                    var list = await listRestService.GetListByIdAsync(dto.TeamReference);

                    await listRestService.NotifyUsersForNewCommentAsync(result.Id,dto.TeamReference, list.Team.TaggedMembers.Select(member => member.Value).ToList());
                }

                // Runs after every comment, shared or private.
                await ConvertFilesIntoComments();

                MessagingCenter.Send(result, "OnNewCommentReceived");
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
                // Rethrowing lets the caller's catch in OnCommentReceived log the error as well.
                throw;
            }
        }

        private static async Task ConvertFilesIntoComments()
        {
            // Reads the main page's binding context, not this view's.
            var taskParent = (TaskCardViewModel)Application.Current.MainPage.BindingContext;

            if (taskParent.FileIds.Any() is false)
            {
                return;
            }

            var convertFilesIntoCommentsRequestDto = new ConvertFilesIntoCommentsRequestDto()
            {
                FileIds = taskParent.FileIds, TeamReference = taskParent.Task.TeamReference
            };

            var userDataStore = new LocalDataStore<UserAccount>();

            var request = await userDataStore.GetItemsAsync();

            request = request.Where(user => user.IsLoggedIn).ToList();


            if (request.Any() is false)
            {
                return;
            }

            var userInfo = request.FirstOrDefault();

            var restService = RestService.For<IListRestService>(userInfo.ServerUrl);

            await restService.DeleteTemporaryAndConvertFilesIntoCommentsAsync(convertFilesIntoCommentsRequestDto);

            // Ids are removed only after the conversion call succeeds; if it throws, they stay for
            // the next attempt.
            taskParent.TryRemovingFileIds();
        }
    }
}
