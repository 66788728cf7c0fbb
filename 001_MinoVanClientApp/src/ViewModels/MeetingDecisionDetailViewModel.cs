/*
 * Backs a decision detail panel: it holds the selected decision, lets the user add, edit and
 * delete comments on it, and sizes the header and body rows by device type and orientation. The
 * constructor resolves services, builds the commands, clears and then registers four
 * MessagingCenter subscriptions, and sets layout defaults. Other view models and the app push
 * loading state, the decision to show, orientation and connectivity through those messages.
 * Comment changes go through CommentHelper, then the decision's list is reread from the cache,
 * then synced. Dispose removes the subscriptions.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Comment;
using MinoVan.Client.App.Services;
using MinoVan.Models.Shared.Enums;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace MinoVan.Client.App.ViewModels
{
    /// <summary>
    /// Call Dispose when the panel is torn down so the four message handlers registered in the
    /// constructor are removed for this instance.
    /// </summary>
    public class MeetingDecisionDetailViewModel : BasePropertyChanged, IDisposable
    {

        IPreferencesService _preferencesService;
        readonly ViewNavigationService _viewNavigationService;
        GridLength _viewHeaderHeight;
        GridLength _viewBodyHeight;
        string _decisionDetailCommentText;
        int _commentsOnDecisionHeight;
        Decision _selectedDecision;
        MinoVanComment _selectedComment;
        public ShareType _shareType;
        bool _isCommentShared;
        bool _isLandScapeMode;
        bool _showCommentDecisionDetail;
        bool _isMeetingLoading;
        bool _haveInternet;
        public MinoVanComment SelectedComment
        {
            get => _selectedComment;
            set
            {
                _selectedComment = value;
                OnPropertyChanged(nameof(SelectedComment));
            }
        }
        /// <summary>
        /// True maps to Public and false to Private. Setting ShareType directly does not update
        /// this flag, so the two can differ.
        /// </summary>
        public bool IsCommentShared
        {
            get => _isCommentShared;
            set
            {
                // Returning early means ShareType is rewritten and notified only on a real change.
                if (_isCommentShared.Equals(value))
                    return;

                _isCommentShared = value;
                ShareType = _isCommentShared ? ShareType.Public : ShareType.Private;
                OnPropertyChanged(nameof(IsCommentShared));
            }
        }
        public ShareType ShareType
        {
            get => _shareType;
            set
            {
                if (object.Equals(_shareType, value))
                    return;

                _shareType = value;
                OnPropertyChanged(nameof(ShareType));
            }
        }
        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        public bool HaveInternet
        {
            get => _haveInternet;
            set
            {
                _haveInternet = value;
                OnPropertyChanged(nameof(HaveInternet));
            }
        }
        public GridLength ViewHeaderHeight
        {
            get { return _viewHeaderHeight; }
            set
            {
                // GridLength compares value and unit type, so reassigning the same size raises no
                // notification.
                if (!_viewHeaderHeight.Equals(value))
                {
                    _viewHeaderHeight = value;
                    OnPropertyChanged(nameof(ViewHeaderHeight));
                }
            }
        }
        public GridLength ViewBodyHeight
        {
            get { return _viewBodyHeight; }
            set
            {
                if (!_viewBodyHeight.Equals(value))
                {
                    _viewBodyHeight = value;
                    OnPropertyChanged(nameof(ViewBodyHeight));
                }
            }
        }
        public bool IsMeetingLoading
        {
            get => _isMeetingLoading;
            set
            {
                if (_isMeetingLoading == value)
                    return;

                _isMeetingLoading = value;
                OnPropertyChanged(nameof(IsMeetingLoading));
            }
        }
        public bool ShowCommentDecisionDetail
        {
            get => _showCommentDecisionDetail;
            set
            {
                if (_showCommentDecisionDetail == value)
                    return;

                _showCommentDecisionDetail = value;
                OnPropertyChanged(nameof(ShowCommentDecisionDetail));
            }
        }
        public bool IsLandScapeMode
        {
            get => _isLandScapeMode;
            set
            {
                if (_isLandScapeMode == value)
                    return;

                _isLandScapeMode = value;
                OnPropertyChanged(nameof(IsLandScapeMode));
            }
        }
        /// <summary>
        /// Any non-blank text opens the comment detail and blank text closes it. For example, "  "
        /// sets ShowCommentDecisionDetail to false.
        /// </summary>
        public string DecisionDetailCommentText
        {
            get => _decisionDetailCommentText;
            set
            {
                _decisionDetailCommentText = value;
                ShowCommentDecisionDetail = !string.IsNullOrWhiteSpace(_decisionDetailCommentText);
                OnPropertyChanged(nameof(DecisionDetailCommentText));
            }
        }
        public Decision SelectedDecision
        {
            get => _selectedDecision;
            set
            {
                if (object.Equals(_selectedDecision, value))
                    return;

                _selectedDecision = value;
                OnPropertyChanged(nameof(SelectedDecision));
            }
        }
        public IAsyncCommand DecisionBackButtonCommand { get; set; }
        public Xamarin.Forms.Command CloseCommentDecisionDetailCommand { get; set; }
        public Xamarin.Forms.Command CloseDecisionViewCommand { get; set; }
        public Xamarin.Forms.Command AddOrUpdateCommentCommand { get; set; }
        public Xamarin.Forms.Command<object> DeleteCommentCommand { get; set; }
        private bool IsDisposed = false;

        /// <summary>
        /// Unsubscribing before subscribing leaves exactly one handler per message for this
        /// instance.
        /// </summary>
        public MeetingDecisionDetailViewModel()
        {
            _preferencesService = DependencyService.Resolve<IPreferencesService>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();

            // New comments start private until IsCommentShared is switched on.
            ShareType = ShareType.Private;
            InitialCommands();
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
            SetDefaultValues();
        }
        /// <summary>
        /// Star values split the height in proportion. On a tablet, 0.6 and 9.4 give the header 6%
        /// and the body 94%. On a desktop the header gets 5%. Phones are not set here and get their
        /// sizes only from the orientation message.
        /// </summary>
        private void SetDefaultValues()
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Tablet:
                    ViewHeaderHeight = new GridLength(0.6, GridUnitType.Star);
                    ViewBodyHeight = new GridLength(9.4, GridUnitType.Star);
                    break;
                case TargetIdiom.Desktop:
                    ViewHeaderHeight = new GridLength(0.5, GridUnitType.Star);
                    ViewBodyHeight = new GridLength(9.5, GridUnitType.Star);
                    break;
            }
            // This is a snapshot at creation. Later changes arrive through the "IsAppHaveInternet"
            // message.
            HaveInternet = MinoVanContext.Instance.CheckConnection;
        }
        private void InitialCommands()
        {
            // AsyncCommand awaits the back handler. The Xamarin.Forms.Command wrappers below start
            // their async handlers without the command awaiting them.
            DecisionBackButtonCommand = new AsyncCommand(DecisionBackButtonClicked);
            AddOrUpdateCommentCommand = new Xamarin.Forms.Command(async () => await AddOrUpdateCommentCommandClicked());
            DeleteCommentCommand = new Xamarin.Forms.Command<object>(async (comment) => await DeleteCommentClicked(comment));
            CloseCommentDecisionDetailCommand = new Xamarin.Forms.Command(CloseCommentDecisionDetailClicked);
            CloseDecisionViewCommand = new Xamarin.Forms.Command(CloseDecisionViewClicked);

        }

        /// <summary>
        /// Clears the draft and hides the editor. SelectedComment is left as is, so a later save
        /// still updates that comment instead of adding one.
        /// </summary>
        private void CloseCommentDecisionDetailClicked()
        {
            DecisionDetailCommentText = "";
            ShowCommentDecisionDetail = false;
        }

        /// <summary>
        /// The topic detail view is told to drop its decision selection only when it is open.
        /// </summary>
        private void CloseDecisionViewClicked()
        {
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);
            SelectedDecision = null;
            if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingTopicDetailView))
            {
                MessagingCenter.Send(this, "UnSelectDecisionkMeetingTopic");
            }
        }

        public async Task AddOrUpdateCommentCommandClicked()
        {
            // IsNullOrEmpty lets text made only of spaces through, even though the setter hides
            // the editor for such text.
            if (!string.IsNullOrEmpty(DecisionDetailCommentText))
            {
                CommentHelper commentHelper = new CommentHelper();
                // With no comment selected, a new Decision comment is linked to
                // SelectedDecision.Id. Otherwise the selected comment is edited in place. Both
                // branches need SelectedDecision to be non-null.
                if (SelectedComment == null)
                    commentHelper.AddComment(DecisionDetailCommentText, ShareType, CommentType.Decision, null, SelectedDecision.Id, null);
                else
                    commentHelper.UpdateComment(DecisionDetailCommentText, ShareType, SelectedComment);

                // The list is refreshed twice. The first refresh shows the local change at once,
                // and the second, after SyncComments, picks up what the sync wrote to the cache.
                UpdateCommentList();
                DecisionDetailCommentText = "";
                // Clearing the selection returns the editor to add mode for the next save.
                SelectedComment = null;
                await commentHelper.SyncComments();
                UpdateCommentList();
            }
        }
        /// <summary>
        /// Replaces the decision's Comments with a new collection. It needs a non-null
        /// SelectedDecision.
        /// </summary>
        private void UpdateCommentList()
        {
            var decisionCommentList = GetAllCommentsByDecsionkId();
            SelectedDecision.Comments = decisionCommentList;
        }

        public ObservableCollection<MinoVanComment> GetAllCommentsByDecsionkId()
        {
            // Each decision has its own cache key, and a missing entry yields an empty list.
            // Comments with a Deleted value are dropped, and the rest are ordered newest first by
            // Created.
            var sortedCommentdList = CacheHelper.Get($"All_Comments_OnDecsion_ByDecsionId_{SelectedDecision.Id}", new System.Collections.Generic.List<MinoVanComment>())
                .Where(comment => !comment.Deleted.HasValue).Where(comment => !comment.Deleted.HasValue)
                .OrderByDescending(comment => comment.Created);
            return Converters.ConvertEnumerableListToObservableCollection.ToObservableCollection(sortedCommentdList);
        }

        private async Task DecisionBackButtonClicked()
        {
            // Scrolls to the topic detail first, then closes, so the close runs only after the
            // scroll completes.
            await _viewNavigationService.ScrollToTopicDetailAsync();
            CloseDecisionViewClicked();
        }
        public async Task DeleteCommentClicked(object comment)
        {
            // The command parameter must be a MinoVanComment, or this cast throws.
            MinoVanComment currentComment = (MinoVanComment)comment;
            CommentHelper commentHelper = new CommentHelper();
            // When the helper returns false, the list and the server are left untouched.
            bool canDelete = await commentHelper.DeleteComment(currentComment);
            if (canDelete)
            {
                var selectedCommentList = GetAllCommentsByDecsionkId();
                SelectedDecision.Comments = selectedCommentList;
                // Only a comment with an Id is synced, and only while connected and outside
                // offline mode. Otherwise the deletion stays local in the cache.
                if (currentComment.Id != null && MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
                    await commentHelper.SyncComments();
            }
        }
        private void SubscribeMessagCenter()
        {
            // Each handler fires only for the named sender type. The same message name sent from
            // another class is ignored.
            MessagingCenter.Subscribe<MeetingDetailsViewModel, bool>(this, "IsMeetingLoading", (sender, isMeetingLoading) =>
            {
                IsMeetingLoading = isMeetingLoading;
            });
            MessagingCenter.Subscribe<MeetingDetailsViewModel, Decision>(this, "LoadSelectedDecision", (sender, selectedDecision) =>
            {
                SelectedDecision = selectedDecision;
            });
            MessagingCenter.Subscribe<ContainerViewModel, bool>(this, "IsLandscapMode", (sender, isLandScapeMode) =>
            {
                IsLandScapeMode = isLandScapeMode;
                // Only phones change layout on rotation. In landscape, 1 and 9 stars give the
                // header 10%. In portrait the header is a fixed 50 units and the body fills the
                // rest.
                if (IsLandScapeMode)
                {
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        ViewHeaderHeight = new GridLength(1, GridUnitType.Star);
                        ViewBodyHeight = new GridLength(9, GridUnitType.Star);
                    }
                }
                else
                {
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        ViewHeaderHeight = new GridLength(50, GridUnitType.Absolute);
                        ViewBodyHeight = new GridLength(1, GridUnitType.Star);
                    }
                }
            });
            MessagingCenter.Subscribe<App, bool>(this, "IsAppHaveInternet", (sender, _isAppHaveInternet) =>
            {
                HaveInternet = _isAppHaveInternet;
            });
        }
        /// <summary>
        /// The type arguments and message names must match those in SubscribeMessagCenter, or the
        /// handler is not removed.
        /// </summary>
        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel, bool>(this, "IsMeetingLoading");
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel, Decision>(this, "LoadSelectedDecision");
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");
            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");

        }
        /// <summary>
        /// Unsubscribing here stops the panel from reacting to messages after it is released.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeMessagCenter();
            IsDisposed = true;
        }
    }
}
