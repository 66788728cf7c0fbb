/*
 * Backs a decision detail view by holding the selected decision, the comment being written or
 * edited, its share setting and the layout row heights, and by exposing the commands the view
 * binds to. Adding, updating or deleting a comment goes through CommentHelper and then reloads the
 * decision's comments. When online and not in offline mode they come from the comment service
 * after a sync; otherwise they come from the cache. The constructor resolves services, builds
 * commands and subscribes to orientation and connectivity messages, and Dispose removes those
 * subscriptions. Closing the view scrolls back to the decision view, closes this one, clears the
 * selection and broadcasts "UnSelectDecisionDetail".
 */
using MinoVan.Client.App.Converters;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Comment;
using MinoVan.Client.App.Services;
using MinoVan.Models.Shared.Enums;
using Syncfusion.XForms.EffectsView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace MinoVan.Client.App.ViewModels
{
    public class DecisionDetailViewModel : BasePropertyChanged, IDisposable
    {
        #region Properties

        #region Comment Properties
        private IPreferencesService _preferencesService;
        private readonly ViewNavigationService _viewNavigationService;

        private string _decisionDetailCommentText;
        /// <summary>
        /// Each set also drives ShowCommentDecisionDetail, so null, empty or whitespace-only text
        /// hides the comment panel. The property notifies on every write, even an unchanged one.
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

        private int _commentsOnDecisionHeight;
       
 
        #endregion Comment Properties

        private Decision _selectedDecision;
        public Decision SelectedDecision
        {
            get => _selectedDecision;
            set {
                // object.Equals accepts null on either side, so clearing an already null selection
                // raises no notification.
                if (object.Equals(_selectedDecision, value)) return;
                _selectedDecision = value;
                OnPropertyChanged(nameof(SelectedDecision));
            }
        }

        private MinoVanComment _selectedComment;
       
        /// <summary>
        /// Null means AddOrUpdateCommentCommandClicked adds a new comment; a non-null value means
        /// the text updates this comment instead.
        /// </summary>
        public MinoVanComment SelectedComment
        {
            get => _selectedComment;
            set {
                _selectedComment = value;
                OnPropertyChanged(nameof(SelectedComment));
            }
        }

        /// <summary>
        /// Backing field of ShareType; writing it directly raises no PropertyChanged.
        /// </summary>
        public ShareType _shareType;

        private bool _isCommentShared;
        public bool IsCommentShared
        {
            get => _isCommentShared;
            set
            {
                // Returning early on an unchanged value keeps ShareType from being written again;
                // a true value maps to Shared and false to Private.
                if (_isCommentShared.Equals(value))
                    return;

                _isCommentShared = value;
                if (_isCommentShared)
                {
                    ShareType = ShareType.Shared;
                }
                else
                {
                    ShareType = ShareType.Private;
                }

                OnPropertyChanged(nameof(IsCommentShared));
            }
        }

        /// <summary>
        /// The value passed to CommentHelper when adding or updating. The mapping runs only from
        /// IsCommentShared to ShareType, so setting ShareType leaves IsCommentShared unchanged.
        /// </summary>
        public ShareType ShareType
        {
            get => _shareType;
            set
            {
                if (object.Equals(_shareType, value)) return;
                _shareType = value;
                OnPropertyChanged(nameof(ShareType));
            }
        }
        
        private GridLength _viewHeaderHeight;
        /// <summary>
        /// Header and body row heights are paired: phones switch them on orientation, and tablets
        /// and desktops get fixed proportions in SetDefaultValues.
        /// </summary>
        public GridLength ViewHeaderHeight
        {
            get
            {
                return _viewHeaderHeight;
            }
            set
            {
                if (!_viewHeaderHeight.Equals(value))
                {
                    _viewHeaderHeight = value;
                    OnPropertyChanged(nameof(ViewHeaderHeight));
                }
            }
        }

        private GridLength _viewBodyHeight;
        public GridLength ViewBodyHeight
        {
            get
            {
                return _viewBodyHeight;
            }
            set
            {
                if (!_viewBodyHeight.Equals(value))
                {
                    _viewBodyHeight = value;
                    OnPropertyChanged(nameof(ViewBodyHeight));
                }
            }
        }

        private bool _haveInternet;
        /// <summary>
        /// Starts from the context's connection check and is then refreshed by "IsAppHaveInternet"
        /// messages.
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

        private bool _isLandScapeMode;

        private bool _showCommentDecisionDetail;
        public bool ShowCommentDecisionDetail
        {
            get => _showCommentDecisionDetail;
            set
            {
                if (_showCommentDecisionDetail == value) return;
                _showCommentDecisionDetail = value;
                OnPropertyChanged(nameof(ShowCommentDecisionDetail));
            }
        }

        /// <summary>
        /// Only phones change heights here. In landscape the header is 1* and the body 9*, so the
        /// header takes one tenth of the height. In portrait the header is a fixed 50 and the body
        /// fills the rest. Other idioms keep the SetDefaultValues proportions.
        /// </summary>
        public bool IsLandScapeMode
        {
            get => _isLandScapeMode;
            set
            {
                if (_isLandScapeMode == value) return;
                _isLandScapeMode = value;
                if (_isLandScapeMode)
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
                        ViewHeaderHeight = new GridLength(50);
                        ViewBodyHeight = new GridLength(1, GridUnitType.Star);
                    }
                }

                OnPropertyChanged(nameof(IsLandScapeMode));
            }

        }

        #endregion Properties

        #region Commands
        public Command AddOrUpdateCommentCommand { set; get; }
        public Command<object> DeleteCommentCommand { set; get; }
        public IAsyncCommand DecisionBackButtonCommand { set; get; }
        public Command CloseCommentDecisionDetailCommand { set; get; }
        public IAsyncCommand CloseDecisionViewCommand { get; set; }
        #endregion Commands

        private bool IsDisposed = false;
        /// <summary>
        /// ShareType starts as Private before any command can run. Unsubscribing before subscribing
        /// removes any handlers already registered for this instance, so each message reaches one
        /// handler.
        /// </summary>
        public DecisionDetailViewModel()
        {
            _preferencesService = DependencyService.Resolve<IPreferencesService>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            ShareType = ShareType.Private;
            InitialCommands();
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
            SetDefaultValues();
        }

        public void EditCommentCommand(MinoVanComment comment)
        {

        }

        /// <summary>
        /// Tablets get 0.6* to 9.4*, a 6% header, and desktops get 0.5* to 9.5*, a 5% header.
        /// Phones are not set here and keep the fields' default values until orientation is known.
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

            // A one-time snapshot; later changes arrive only through the "IsAppHaveInternet"
            // message.
            HaveInternet = MinoVanContext.Instance.CheckConnection;
        }

        /// <summary>
        /// Command&lt;object&gt; passes the bound command parameter straight to
        /// DeleteCommentClicked, which casts it.
        /// </summary>
        private void InitialCommands()
        {
            DecisionBackButtonCommand = new AsyncCommand(DecisionBackButtonClicked);
            AddOrUpdateCommentCommand = new Command(async () => await AddOrUpdateCommentCommandClicked());
            DeleteCommentCommand = new Command<object>(async (comment) => await DeleteCommentClicked(comment));
            CloseCommentDecisionDetailCommand = new Command(CloseCommentDecisionDetailClicked);
            CloseDecisionViewCommand = new AsyncCommand(CloseDecisionViewClicked);
        }

        /// <summary>
        /// SelectedComment is not cleared here, so if one was selected, a later save still updates
        /// that comment.
        /// </summary>
        private void CloseCommentDecisionDetailClicked()
        {
            DecisionDetailCommentText = "";
            ShowCommentDecisionDetail = false;
        }

        /// <summary>
        /// Order matters: scroll back first, then close this view, then clear the selection, so
        /// listeners of "UnSelectDecisionDetail" see no selected decision.
        /// </summary>
        private async Task CloseDecisionViewClicked()
        {
            await _viewNavigationService.ScrollToDecisionView();
            _viewNavigationService.CloseView(MinoVanViews.LazyDecisionDetailView);
            SelectedDecision = null;
            MessagingCenter.Send(this, "UnSelectDecisionDetail");
        }

        /// <summary>
        /// ScrollToDecisionView runs here and again inside CloseDecisionViewClicked.
        /// </summary>
        private async Task DecisionBackButtonClicked()
        {
            await _viewNavigationService.ScrollToDecisionView();
            await CloseDecisionViewClicked();
        }

        /// <summary>
        /// Empty or null text does nothing, but whitespace-only text passes this check.
        /// SelectedDecision must be non-null because its Id is read. The return values of
        /// AddComment and UpdateComment are not used.
        /// </summary>
        public async Task AddOrUpdateCommentCommandClicked()
        {
            if (!string.IsNullOrEmpty(DecisionDetailCommentText))
            {
                var commentHelper = new CommentHelper();

                if (SelectedComment == null)
                    commentHelper.AddComment(DecisionDetailCommentText, ShareType, CommentType.Decision, null, SelectedDecision.Id, null);
                else
                    commentHelper.UpdateComment(DecisionDetailCommentText, ShareType, SelectedComment);

                // Replacing Comments with a new collection makes bindings pick up the full
                // reloaded list. Clearing the text and SelectedComment then puts the view back
                // into add mode.
                var allComments = await GetAllCommentsOnDecsionByDecsionId(SelectedDecision.Id);
                SelectedDecision.Comments = allComments.ToObservableCollection();
                DecisionDetailCommentText = "";
                SelectedComment = null;
            }
        }

        /// <summary>
        /// The online branch syncs before fetching and returns the service's list as it comes. The
        /// offline branch reads the cache, treats a missing entry as empty, drops comments whose
        /// Deleted has a value, and sorts newest Created first.
        /// </summary>
        private async Task<IEnumerable<MinoVanComment>> GetAllCommentsOnDecsionByDecsionId(Guid decsionId)
        {
            IEnumerable<MinoVanComment> allCommentsOnDecsion;
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                var commentService = new CommentService();
                var commentHelper = new CommentHelper();
                await commentHelper.SyncComments();
                allCommentsOnDecsion = await commentService.GetAllCommentsOnDecsionByDecsionId(decsionId);
            }
            else
            {
                allCommentsOnDecsion = GetAllCommentOnDecsionCachedData(decsionId) ?? new List<MinoVanComment>();
                allCommentsOnDecsion = allCommentsOnDecsion
                    .Where(comment => !comment.Deleted.HasValue)
                    .Where(comment => !comment.Deleted.HasValue)
                    .OrderByDescending(comment => comment.Created);
            }
            return allCommentsOnDecsion;
        }

        /// <summary>
        /// The key embeds the decision id, so each decision has its own cache entry.
        /// </summary>
        private IEnumerable<MinoVanComment> GetAllCommentOnDecsionCachedData(Guid decsionId)
           => CacheHelper.Get<IEnumerable<MinoVanComment>>($"All_Comments_OnDecsion_ByDecsionId_{decsionId}");


        /// <summary>
        /// Comments reload only when DeleteComment returns true. The extra sync runs after the
        /// reload, and only for a comment with an Id while online and not in offline mode.
        /// </summary>
        public async Task DeleteCommentClicked(object comment)
        {
            // A direct cast, so a parameter that is not an MinoVanComment throws
            // InvalidCastException before anything is deleted.
            var currentComment = (MinoVanComment)comment;
            var commentHelper = new CommentHelper();
            var canDelete = await commentHelper.DeleteComment(currentComment);
            if (canDelete)
            {
                var allComments = await GetAllCommentsOnDecsionByDecsionId(SelectedDecision.Id);
                SelectedDecision.Comments = allComments.ToObservableCollection();
                if (currentComment.Id.HasValue && MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
                {
                    await commentHelper.SyncComments();
                }
            }
        }

        /// <summary>
        /// The handler sets IsLandScapeMode and then applies the same heights again. That second
        /// step also covers a repeated orientation value, where the setter returns early and
        /// changes nothing.
        /// </summary>
        private void SubscribeMessagCenter()
        {

            MessagingCenter.Subscribe<ContainerViewModel, bool>(this, "IsLandscapMode", (sender, isLandScapeMode) =>
            {
                IsLandScapeMode = isLandScapeMode;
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
                        ViewHeaderHeight = new GridLength(50);
                        ViewBodyHeight = new GridLength(1, GridUnitType.Star);
                    }
                }
            });

            // Sender must be App for the handler to run, because the generic sender type filters
            // messages.
            MessagingCenter.Subscribe<App, bool>(this, "IsAppHaveInternet", (sender, _isAppHaveInternet) => { HaveInternet = _isAppHaveInternet; });
        }

        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");
            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");
        }

        /// <summary>
        /// Removing the subscriptions stops MessagingCenter from calling into this instance after
        /// disposal.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeMessagCenter();
            IsDisposed= true;
        }
    }
}
