/*
 * Runs the main screen's shell. The constructor resolves the section view models from the
 * DependencyService and exposes them for binding. It also builds a four-entry sidebar, and
 * selecting an entry pushes the matching page; other members flip layout values between portrait
 * and landscape. Sign-out can come from the command, the options list or a "SignOut" message, and
 * it pushes the login page, clears the token the way the user logged in, trims the navigation
 * stack and empties the child view models' cached data. The change-password form colors four
 * strength rules as the user types, sets a match flag from the confirmation field, and on submit
 * calls the login service and stores the new password. Login user, connection state, device width
 * and the landscape flag live in the MinoVanContext singleton, while MessagingCenter carries the
 * view-switch, landscape and connectivity signals.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.Views;
using MinoVan.Models.Shared;
using MinoVan.Models.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace MinoVan.Client.App.ViewModels
{
    /// <summary>
    /// Screen-level view model that holds the child view models for meetings, tasks, decisions and
    /// the account page, and switches the layout between portrait and landscape. Dispose
    /// unsubscribes its messages, so it has to be called before a replacement instance is made.
    /// </summary>
    public class ContainerViewModel : BasePropertyChanged, IDisposable
    {
        #region properties
        /// <summary>
        /// Both sign-out paths use this to clear the cached token when the login type is Microsoft.
        /// </summary>
        IAuthenticationService _authenticationService;
        private bool _haveInternet;

        private bool _isSearchListViewVisible;

        private bool _isMeetingListViewVisible;


        private float _accountViewWidth;
        private double _widthSideBarIcon;
        private bool _isCommentTopicSwipe;

        /// <summary>
        /// SetDefaultValuesOnPortraitMode and SetDefaultValuesOnLandscapeMode set these layout
        /// values as a group.
        /// </summary>
        private int _containerOrder;
        private FlexDirection _containerDirection;
        private StackOrientation _sideBarOrientation;
        private List<string> _userViewOptions;
        private List<SideBarItem> _sideBarItems;
        private Orientation _listOrientation;
        private SideBarItem _selectedSideBar;
        /// <summary>
        /// The IsLandScapeMode setter copies this flag into MinoVanContext.IsLandscapMode, so other
        /// code can read the mode from the context.
        /// </summary>
        private bool _isLandScapeMode;
        #region change Password
        private string _oldPassword;
        private string _newPassword;
        private string _confirmPassword;
        private bool _isPasswordMatch;

        /// <summary>
        /// Each of these four colors is Black while the new password is empty, Green when its rule
        /// holds and Red when it fails. ConfirmPassword reads them to decide IsPasswordMatch.
        /// </summary>
        private Color _letterlowerCaseColor;
        private Color _letterUppercaseColor;
        private Color _digit_PunctuationColor;
        private Color _characterslongColor;
        #endregion
        #endregion
        #region services
        private readonly INavigationService _navigationService;
        private readonly ViewNavigationService _viewNavigationService;
        #endregion

        #region command
        public IAsyncValueCommand<SideBarItem> SelectionChangedSideBarItemCommand { get; set; }

        public Command<ItemTappedEventArgs> SelectUserOptionCommand { get; set; }
        public Command SubmitChangePasswordCommand { get; set; }
        public Command SignOutCommand { get; set; }
        #endregion
        #region ViewModels
        public TaskViewModel TaskViewModel { get; }
        public TaskDetailsViewModel TaskDetailsViewModel { get; }
        public DecisionsViewModel DecisionsViewModel { get; }
        public DecisionDetailViewModel DecisionDetailViewModel { get; }
        public MeetingListViewModel MeetingListViewModel { get; }
        public SearchListViewModel SearchListViewModel { get; }
        public MeetingHistoryViewModel MeetingHistoryViewModel { get; }
        public MeetingDetailsViewModel MeetingDetailsViewModel { get; }

        public AllOpenTaskViewModel AllOpenTaskViewModel { get; }
        public UsersOnGroupViewModel UsersOnGroupViewModel { get; }
        public AllAttachmentsViewModel AllAttachmentsViewModel { get; }
        public TopicDetailViewModel TopicDetailViewModel { get; }
        public MeetingTaskDetailsViewModel MeetingTaskDetailsViewModel { get; }
        public MeetingDecisionDetailViewModel MeetingDecisionDetailViewModel { get; }
        public AccountViewModel AccountViewModel { get; }
        /// <summary>
        /// Reused after a successful password change to call UserAccessToken with the login email
        /// and the new password.
        /// </summary>
        public readonly LoginPageViewModel _loginPageViewModel;
        #endregion

        #region PublicParamters
        /// <summary>
        /// Built on each read from the localized label and the app version in MinoVanContext, and
        /// it raises no change notification.
        /// </summary>
        public string VersionNumber => Localization.Localize("VERSION_NUMBER") + MinoVanContext.Instance.APP_VERSION;

        public float AccountViewWidth
        {
            get => _accountViewWidth;
            set
            {
                if (!_accountViewWidth.Equals(value))
                {
                    _accountViewWidth = value;
                    OnPropertyChanged("AccountViewWidth");
                }
            }
        }
        #region change Password
        public string OldPassword
        {
            get { return _oldPassword; }
            set
            {
                if (_oldPassword == value) return;

                _oldPassword = value;
                OnPropertyChanged("OldPassword");
            }
        }

        public string NewPassword
        {
            get { return _newPassword; }
            set
            {
                if (_newPassword == value) return;

                _newPassword = value;
                // A null or empty value resets all four rule colors to Black rather than Red.
                // Because the ConfirmPassword check needs all four to be Green, the next change
                // there leaves IsPasswordMatch false.
                if (string.IsNullOrEmpty(_newPassword))
                {
                    LetterlowerCaseColor = Color.Black;
                    LetterUppercaseColor = Color.Black;
                    Digit_PunctuationColor = Color.Black;
                    CharacterslongColor = Color.Black;
                }
                else
                {
                    ChangeStatusNewPasswordColors(_newPassword);
                }
                OnPropertyChanged("NewPassword");
            }
        }

        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                if (_confirmPassword == value) return;

                _confirmPassword = value;

                // The flag is evaluated only when ConfirmPassword changes, so it reflects
                // NewPassword and the rule colors as they stood at that moment. Example:
                // NewPassword "Abcdefgh1x" turns all four Green, and typing the same text here
                // sets the flag true; one differing character sets it false.
                if (_confirmPassword == NewPassword && LetterUppercaseColor == Color.Green && LetterlowerCaseColor == Color.Green && Digit_PunctuationColor == Color.Green && CharacterslongColor == Color.Green)
                {
                    IsPasswordMatch = true;
                }
                else
                {
                    IsPasswordMatch = false;
                }

                OnPropertyChanged("ConfirmPassword");
            }
        }

        public bool IsPasswordMatch
        {
            get { return _isPasswordMatch; }
            set
            {
                if (_isPasswordMatch == value) return;

                _isPasswordMatch = value;
                OnPropertyChanged("IsPasswordMatch");
            }
        }

        public Color LetterUppercaseColor
        {
            get => _letterUppercaseColor;
            set
            {
                if (_letterUppercaseColor == value) return;

                _letterUppercaseColor = value;
                OnPropertyChanged("LetterUppercaseColor");
            }
        }
        public Color LetterlowerCaseColor
        {
            get => _letterlowerCaseColor;
            set
            {
                if (_letterlowerCaseColor == value) return;

                _letterlowerCaseColor = value;
                OnPropertyChanged("LetterlowerCaseColor");
            }
        }
        public Color Digit_PunctuationColor
        {
            get => _digit_PunctuationColor;
            set
            {
                if (_digit_PunctuationColor == value) return;

                _digit_PunctuationColor = value;
                OnPropertyChanged("Digit_PunctuationColor");
            }
        }
        public Color CharacterslongColor
        {
            get => _characterslongColor;
            set
            {
                if (_characterslongColor == value) return;

                _characterslongColor = value;
                OnPropertyChanged("CharacterslongColor");
            }
        }
        #endregion
        public double WidthSideBarIcon
        {
            get => _widthSideBarIcon;
            set
            {
                if (_widthSideBarIcon == value) return;

                _widthSideBarIcon = value;
                OnPropertyChanged("WidthSideBarIcon");
            }
        }
        /// <summary>
        /// Picks a width by device family. Desktop and Unsupported get desktopWidth, Phone and
        /// Tablet get deviceWidth, and any other idiom falls through the default case to
        /// desktopWidth as well.
        /// </summary>
        public double GetViewWidth(double desktopWidth, double deviceWidth)
        {
            switch (Xamarin.Forms.Device.Idiom)
            {
                case TargetIdiom.Unsupported:
                case TargetIdiom.Desktop:
                    return desktopWidth;
                case TargetIdiom.Phone:
                case TargetIdiom.Tablet:
                    return deviceWidth;
                default:
                    break;
            }
            return desktopWidth;
        }

        public bool IsCommentTopicSwipe
        {
            get => _isCommentTopicSwipe;
            set
            {
                if (_isCommentTopicSwipe == value) return;

                _isCommentTopicSwipe = value;
                OnPropertyChanged("IsCommentTopicSwipe");
            }
        }

        public bool IsLandScapeMode
        {
            get { return _isLandScapeMode; }
            set
            {
                // This setter has no equality check, so every assignment runs all of its steps
                // even when the value is unchanged. It rewrites the shared context flag,
                // recomputes AccountViewWidth (a fixed 400 in landscape, the context's device
                // width in portrait) and broadcasts "IsLandscapMode" with the new value.
                _isLandScapeMode = value;
                MinoVanContext.Instance.IsLandscapMode=value;
                if (_isLandScapeMode)
                {
                    AccountViewWidth = 400f;
                }
                else
                {
                    AccountViewWidth = (float)MinoVanContext.Instance.DeviceWidth;
                }
                MessagingCenter.Send<ContainerViewModel, bool>(this, "IsLandscapMode", _isLandScapeMode);
                OnPropertyChanged("IsLandScapeMode");
            }
        }

        public List<string> UserViewOptions
        {
            get => _userViewOptions;
            set
            {
                if (_userViewOptions == value) return;

                _userViewOptions = value;
                OnPropertyChanged("UserViewOptions");
            }
        }

        public SideBarItem SelectedSideBar
        {
            get { return _selectedSideBar; }
            set
            {
                if (_selectedSideBar == value) return;

                _selectedSideBar = value;
                OnPropertyChanged("SelectedSideBar");
            }
        }

        /// <summary>
        /// Builds a new User on every read from the login email and name in MinoVanContext, so it
        /// mirrors the context's current login values instead of a cached copy.
        /// </summary>
        public User LogedUser
        {
            get => new User()
            {
                Emailaddress = MinoVanContext.Instance.GetLoginUserEmail,
                Name = MinoVanContext.Instance.GetLoginUserName
            };
        }

        public Orientation ListOrientation
        {
            get => _listOrientation;
            set
            {
                if (_listOrientation == value) return;

                _listOrientation = value;
                OnPropertyChanged("ListOrientation");
            }
        }

        public List<SideBarItem> SideBarItems
        {
            get => _sideBarItems;
            set
            {
                if (_sideBarItems == value) return;

                _sideBarItems = value;
                OnPropertyChanged("SideBarItems");
            }
        }

        public int ContainerOrder
        {
            get => _containerOrder;
            set
            {
                if (_containerOrder == value) return;

                _containerOrder = value;
                OnPropertyChanged("ContainerOrder");
            }
        }

        public FlexDirection ContainerDirection
        {
            get => _containerDirection;
            set
            {
                if (_containerDirection == value) return;

                _containerDirection = value;
                OnPropertyChanged("ContainerDirection");
            }
        }

        public StackOrientation SideBarOrientation
        {
            get => _sideBarOrientation;
            set
            {
                if (_sideBarOrientation == value) return;

                _sideBarOrientation = value;
                OnPropertyChanged("SideBarOrientation");
            }
        }

        #endregion

        #region ViewModelProperties
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is the same.
        /// </summary>
        public bool HaveInternet
        {
            get { return _haveInternet; }
            set
            {
                _haveInternet = value;
                OnPropertyChanged("HaveInternet");
            }
        }
        public bool IsMeetingListViewVisible
        {
            get { return _isMeetingListViewVisible; }
            set
            {
                _isMeetingListViewVisible = value;
                // Every set, including a repeat of the current value, sends
                // "SwitchMeetingListView" with the new flag.
                MessagingCenter.Send(this, "SwitchMeetingListView", _isMeetingListViewVisible);
                OnPropertyChanged("IsMeetingListViewVisible");
            }
        }
        public bool IsSearchListViewVisible
        {
            get { return _isSearchListViewVisible; }
            set
            {
                // Sends "SwitchSearchListView" on every set, mirroring IsMeetingListViewVisible.
                // The two SwitchView handlers always set one of this pair true and the other
                // false.
                _isSearchListViewVisible = value;
                MessagingCenter.Send(this, "SwitchSearchListView", _isSearchListViewVisible);
                OnPropertyChanged("IsSearchListViewVisible");
            }
        }
        #endregion
        private bool IsDisposed = false;
        public ContainerViewModel()
        {
            _navigationService = DependencyService.Resolve<INavigationService>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            _authenticationService = DependencyService.Resolve<IAuthenticationService>();

            TaskViewModel = DependencyService.Resolve<TaskViewModel>();
            TaskDetailsViewModel = DependencyService.Resolve<TaskDetailsViewModel>();
            DecisionsViewModel = DependencyService.Resolve<DecisionsViewModel>();
            DecisionDetailViewModel = DependencyService.Resolve<DecisionDetailViewModel>();
            MeetingListViewModel = DependencyService.Resolve<MeetingListViewModel>();
            SearchListViewModel = DependencyService.Resolve<SearchListViewModel>();
            MeetingHistoryViewModel = DependencyService.Resolve<MeetingHistoryViewModel>();
            MeetingDetailsViewModel = DependencyService.Resolve<MeetingDetailsViewModel>();
            AllOpenTaskViewModel = DependencyService.Resolve<AllOpenTaskViewModel>();
            UsersOnGroupViewModel = DependencyService.Resolve<UsersOnGroupViewModel>();
            AllAttachmentsViewModel = DependencyService.Resolve<AllAttachmentsViewModel>();
            TopicDetailViewModel = DependencyService.Resolve<TopicDetailViewModel>();
            MeetingTaskDetailsViewModel = DependencyService.Resolve<MeetingTaskDetailsViewModel>();
            MeetingDecisionDetailViewModel = DependencyService.Resolve<MeetingDecisionDetailViewModel>();
            AccountViewModel = DependencyService.Resolve<AccountViewModel>();
            _loginPageViewModel= DependencyService.Resolve<LoginPageViewModel>();

            SelectionChangedSideBarItemCommand = new AsyncValueCommand<SideBarItem>(sideBarItem => SelectionChangedSideBarItem(sideBarItem));

            SelectUserOptionCommand = new Command<ItemTappedEventArgs>(async (selectedOption) =>
            {
                await SelectUserOptionClicked(selectedOption);
            });
            SubmitChangePasswordCommand = new Command(async () =>
            {
                await SubmitChangePasswordClicked();
            });
            SignOutCommand = new Command(async()=>await SignOutClicked());
            // The list must exist before FillSideBarItems and MakeMeetingPageSelected, which add
            // to it and walk it, so the screen opens with Meetings selected.
            SideBarItems = new List<SideBarItem>();
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
            FillSideBarItems();
            MakeMeetingPageSelected();
            FillUserDetailViewOption();

            SetDefaultSideBarIconWidth();
            // No code above assigns _isLandScapeMode, so it still holds its default false here.
            // The account view therefore starts at the device width until the portrait or
            // landscape defaults are applied.
            if (_isLandScapeMode)
            {
                AccountViewWidth = 400f;
            }
            else
            {
                AccountViewWidth = (float)MinoVanContext.Instance.DeviceWidth;
            }
        }
        /// <summary>
        /// The login page is pushed before RemovePreviousPages, so it is the top page left once
        /// every page beneath it is removed. Microsoft logins clear their token through the
        /// authentication service with the MSAL config, and other logins go through
        /// LoginService.SignOutUser. The sidebar is reset to Meetings so the next session starts on
        /// that tab. When offline, nothing is signed out and only an alert is shown.
        /// </summary>
        private async Task SignOutClicked()
        {
            if (MinoVanContext.Instance.CheckConnection)
            {
                _viewNavigationService.CloseAllViews();
                // Tells the meeting views to release their state while MeetingPage, which
                // unsubscribes when it disappears, is still showing.
                MessagingCenter.Send(this, "DisposeAllMeetingViews");
                await _navigationService.PushAsync(new LoginPage(), false);
                if (MinoVanContext.Instance.CheckLoginBy == LoginType.Microsoft)
                {
                    await _authenticationService.ClearTokenCache(MinoVanContext.Instance.GetMsalConfig());
                }
                else
                {
                    var _loginService = new LoginService();
                    await _loginService.SignOutUser();
                }
                RemovePreviousPages();
                MakeAllSideBarUnSelected();
                MakeMeetingPageSelected();
                MinoVanContext.Instance.RemoveAccessToken(MinoVanContext.Instance.GetLoginUserEmail);
                MinoVanContext.Instance.ClearLoginUser();

                #region Clear UI Data
                // Nulling the collections, selections and search text of the child view models
                // drops the signed-out user's meetings, tasks, decisions and history from them.
                if (TaskViewModel.AllTasks != null)
                {
                    TaskViewModel.AllTasks = null;
                }

                if (DecisionsViewModel.AllDecisions != null)
                {
                    DecisionsViewModel.AllDecisions = null;
                }

                if (TaskViewModel.AllTasks != null)
                {
                    TaskViewModel.AllTasks = null;
                }

                if (DecisionsViewModel.AllDecisions != null)
                {
                    DecisionsViewModel.AllDecisions = null;
                }
                if (MeetingListViewModel.MeetingList != null)
                {
                    MeetingListViewModel.MeetingList = null;
                }

                if (MeetingHistoryViewModel.AllHistoryItems != null)
                {
                    MeetingHistoryViewModel.AllHistoryItems = null;
                }

                if (MeetingDetailsViewModel.SelectedMeeting != null)
                {
                    MeetingDetailsViewModel.SelectedMeeting = null;
                }
                if (MeetingDetailsViewModel.SelectedTopic != null)
                {
                    MeetingDetailsViewModel.SelectedTopic = null;
                }
                if (SearchListViewModel.ResultSearchMeetingList != null)
                {
                    SearchListViewModel.ResultSearchMeetingList = null;
                }
                if (!string.IsNullOrEmpty(SearchListViewModel.SearchTextOnAllItems))
                {
                    SearchListViewModel.SearchTextOnAllItems = null;
                }
                #endregion
            }
            else
            {

                await Application.Current.MainPage.DisplayAlert(Localization.Localize("BUTTON_NOTE"),
              Localization.Localize("NOCONNECTION"), Localization.Localize("BUTTON_OK"));
            }
        }

        /// <summary>
        /// When offline this returns without an alert. It sends a request only when NewPassword
        /// equals ConfirmPassword and all three fields are non-empty. ConfirmPassword is sent as
        /// the new value, and by that check it equals NewPassword.
        /// </summary>
        private async Task SubmitChangePasswordClicked()
        {
            if (MinoVanContext.Instance.CheckConnection)
            {
                if (NewPassword == ConfirmPassword && !string.IsNullOrEmpty(OldPassword) && !string.IsNullOrEmpty(NewPassword) && !string.IsNullOrEmpty(ConfirmPassword))
                {
                    var _loginService = new LoginService();
                    ChangePassword changePasswordItem = new ChangePassword()
                    {
                        Email = MinoVanContext.Instance.GetLoginUserEmail,
                        OldPassword = OldPassword,
                        NewPassword = ConfirmPassword
                    };
                    // On a false result the fields are left as typed and no message is shown.
                    bool isChanged = await _loginService.ChangeUserPassword(changePasswordItem);
                    if (isChanged)
                    {
                        // The stored password is replaced before UserAccessToken runs, so the
                        // context already holds the new password when the login view model is
                        // called.
                        MinoVanContext.Instance.RemoveLoginUserPassword();
                        MinoVanContext.Instance.SetLoginUserPassword(ConfirmPassword);
                        await _loginPageViewModel.UserAccessToken(false, MinoVanContext.Instance.GetLoginUserEmail, ConfirmPassword);
                        // NewPassword is cleared before ConfirmPassword on purpose. Setting
                        // NewPassword to "" turns the colors Black, so when ConfirmPassword then
                        // becomes "" the match check sees colors that are not Green and sets
                        // IsPasswordMatch false.
                        OldPassword = "";
                        NewPassword = "";
                        ConfirmPassword = "";
                    }
                  
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(Localization.Localize("BUTTON_NOTE"),
              Localization.Localize("FORMS_NOTEQUAL"), Localization.Localize("BUTTON_OK"));
                }

            }
        }
        /// <summary>
        /// Called only with a non-empty password, and each rule is checked on its own. Both length
        /// bounds are strict, so only 9 to 14 characters turn Green: "Abcdefg1" has 8 and is Red,
        /// "Abcdefg12" has 9 and is Green, and a 15-character password is Red again.
        /// </summary>
        void ChangeStatusNewPasswordColors(string newPassword)
        {
            if (newPassword.Any(char.IsUpper))
            {
                LetterUppercaseColor = Color.Green;
            }
            else
            {
                LetterUppercaseColor = Color.Red;
            }

            if (newPassword.Any(char.IsLower))
            {
                LetterlowerCaseColor = Color.Green;
            }
            else
            {
                LetterlowerCaseColor = Color.Red;
            }

            // This turns green when the password has a digit or a punctuation character, so
            // "Abcdefgh1" turns it green.
            if (newPassword.Any(char.IsDigit) || newPassword.Any(char.IsPunctuation))
            {
                Digit_PunctuationColor = Color.Green;
            }
            else
            {
                Digit_PunctuationColor = Color.Red;
            }

            if (newPassword.Length > 8 && newPassword.Length < 15)
            {
                CharacterslongColor = Color.Green;
            }
            else
            {
                CharacterslongColor = Color.Red;
            }

        }
        /// <summary>
        /// In portrait on a non-UWP tablet, each icon gets a quarter of the device width, one share
        /// for each of the four items FillSideBarItems adds; for example, 800 gives 200. Landscape,
        /// phones, desktops and UWP get a fixed 60.
        /// </summary>
        private void SetDefaultSideBarIconWidth()
        {
            if (!IsLandScapeMode && Device.RuntimePlatform != Device.UWP && Device.Idiom == TargetIdiom.Tablet)
            {
                WidthSideBarIcon = MinoVanContext.Instance.DeviceWidth / 4;
            }
            else
            {
                WidthSideBarIcon = 60;
            }
        }

        /// <summary>
        /// Only the sign-out label, compared as text in the current language, triggers an action; a
        /// null item or any other text is ignored. ItemData is cast to string, so the options list
        /// must hold strings as FillUserDetailViewOption builds it. After that the steps match
        /// SignOutClicked in the same order.
        /// </summary>
        private async Task SelectUserOptionClicked(ItemTappedEventArgs selectedOption)
        {
            if (selectedOption.ItemData != null)
            {
                string select = (string)selectedOption.ItemData;
                if (select == Localization.Localize("BUTTON_SIGNOUT"))//SignOut
                {
                    if (MinoVanContext.Instance.CheckConnection)
                    {
                        _viewNavigationService.CloseAllViews();
                        MessagingCenter.Send(this, "DisposeAllMeetingViews");
                        await _navigationService.PushAsync(new LoginPage(),false);
                        if (MinoVanContext.Instance.CheckLoginBy == LoginType.Microsoft)
                        {
                            await _authenticationService.ClearTokenCache(MinoVanContext.Instance.GetMsalConfig());

                        }
                        else
                        {
                            var _loginService = new LoginService();
                            await _loginService.SignOutUser();
                        }
                        RemovePreviousPages();
                        MakeAllSideBarUnSelected();
                        MakeMeetingPageSelected();

                        #region Clear UI Data
                        // Here RemoveAccessToken runs before ClearLoginUser, so it receives the
                        // current user's email.
                        MinoVanContext.Instance.RemoveAccessToken(MinoVanContext.Instance.GetLoginUserEmail);
                        MinoVanContext.Instance.ClearLoginUser();
                        if (TaskViewModel.AllTasks != null)
                        {
                            TaskViewModel.AllTasks = null;
                        }

                        if (DecisionsViewModel.AllDecisions != null)
                        {
                            DecisionsViewModel.AllDecisions = null;
                        }

                        if (TaskViewModel.AllTasks != null)
                        {
                            TaskViewModel.AllTasks = null;
                        }

                        if (DecisionsViewModel.AllDecisions != null)
                        {
                            DecisionsViewModel.AllDecisions = null;
                        }
                        if (MeetingListViewModel.MeetingList!=null)
                        {
                            MeetingListViewModel.MeetingList = null;
                        }

                        if (MeetingHistoryViewModel.AllHistoryItems!=null)
                        {
                            MeetingHistoryViewModel.AllHistoryItems = null;
                        }

                        if (MeetingDetailsViewModel.SelectedMeeting != null)
                        {
                            MeetingDetailsViewModel.SelectedMeeting = null;
                        }
                        if (MeetingDetailsViewModel.SelectedTopic != null)
                        {
                            MeetingDetailsViewModel.SelectedTopic = null;
                        } 
                        if (SearchListViewModel.ResultSearchMeetingList != null)
                        {
                            SearchListViewModel.ResultSearchMeetingList = null;
                        }
                        if (!string.IsNullOrEmpty(SearchListViewModel.SearchTextOnAllItems))
                        {
                            SearchListViewModel.SearchTextOnAllItems = null;
                        }
                        #endregion
                    }
                    else
                    {

                        await Application.Current.MainPage.DisplayAlert(Localization.Localize("BUTTON_NOTE"),
                      Localization.Localize("NOCONNECTION"), Localization.Localize("BUTTON_OK"));
                    }
                }
            }
        }
        /// <summary>
        /// Removes every page under the top one, leaving the top page as the only entry. The stack
        /// is copied with ToList so removing pages does not disturb the list being indexed.
        /// Example: with pages A, B and C stacked, max is 2, so indices 0 and 1 (A and B) are
        /// removed and only C remains.
        /// </summary>
        public void RemovePreviousPages ()
        {          
            var navigation = Xamarin.Forms.Application.Current.MainPage.Navigation;
            if (navigation!=null)
            {
                if (navigation.NavigationStack.Count() > 1)
                {
                    var pages = navigation.NavigationStack.ToList();


                    for (int i = 0, max = pages.Count() - 1; i < max; ++i)
                        navigation.RemovePage(pages[i]);
                }
            }

        }
        private void FillUserDetailViewOption()
        {
            UserViewOptions = new List<string>()
            {
                Localization.Localize("BUTTON_SIGNOUT")
            };
        }

        /// <summary>
        /// IsLandScapeMode is assigned first so that SetDefaultSideBarIconWidth, called last, reads
        /// the new mode.
        /// </summary>
        public void SetDefaultValuesOnPortraitMode()
        {
            IsLandScapeMode = false;
            ListOrientation = Orientation.Vertical;
            ContainerDirection = FlexDirection.Row;
            SideBarOrientation = StackOrientation.Horizontal;
            ContainerOrder = 1;
            SetDefaultSideBarIconWidth();
        }

        /// <summary>
        /// Same order as the portrait variant with every layout value swapped: horizontal list,
        /// column direction, vertical sidebar and order 0.
        /// </summary>
        public void SetDefaultValuesOnLandscapeMode()
        {
            IsLandScapeMode = true;
            ListOrientation = Orientation.Horizontal;
            ContainerDirection = FlexDirection.Column;
            SideBarOrientation = StackOrientation.Vertical;
            ContainerOrder = 0;
            SetDefaultSideBarIconWidth();
        }

        /// <summary>
        /// Titles are resource keys, not display text, and IsTranslate is set on each.
        /// SelectionChangedSideBarItem and MakeMeetingPageSelected match on these exact keys, so
        /// renaming a title here means changing those comparisons too.
        /// </summary>
        private void FillSideBarItems()
        {
            SideBarItems.Add(new SideBarItem
            {
                FontFamily = (string)Application.Current.Resources["MINOVANICONS"],
                IconText = "\uE919",
                Title = "TITLES_MEETINGS",
                IsTranslate = true
            });
            SideBarItems.Add(new SideBarItem
            {
                FontFamily = (string)Application.Current.Resources["MINOVANICONS"],
                IconText = "\uE91B",
                Title = "HEADERS_TASKS",
                IsTranslate = true
            });
            SideBarItems.Add(new SideBarItem
            {
                FontFamily = (string)Application.Current.Resources["MINOVANICONS"],
                IconText = "\uE917",
                Title = "HEADERS_DECISIONS",
                IsTranslate = true
            });
            SideBarItems.Add(new SideBarItem
            {
                FontFamily = (string)Application.Current.Resources["IONICONS"],
                IconText = "\uF20B",
                Title = "MORE",
                IsTranslate = true
            });
        }

        /// <summary>
        /// The top page is read before anything changes. A page is pushed only when the top page is
        /// not already of the tapped tab's type, so tapping the current tab just re-marks its
        /// selection. Each new page push is followed by RemoveLastPage on the navigation service.
        /// </summary>
        private async ValueTask SelectionChangedSideBarItem(SideBarItem sideBarItem)
        {

            var openedPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
            MakeAllSideBarUnSelected();
            // The tapped item is looked up by Title in SideBarItems and used without a null check,
            // so it must carry the title of one of the four entries.
            var item = SideBarItems.FirstOrDefault(i => i.Title == sideBarItem.Title);
            item.IsSelected = true;


            // From here the method runs as a continuation, so the caller gets control back with
            // the selection already marked before any navigation starts.
            await Task.Delay(1);
            if (sideBarItem.Title == "HEADERS_TASKS")
            {

                if (openedPage is TaskPage == false)
                {
                    await _navigationService.PushAsync(new TaskPage(),false);
                    _navigationService.RemoveLastPage();
                }
            }
            else if (sideBarItem.Title == "TITLES_MEETINGS")
            {
                if (openedPage is MeetingPage == false)
                {
                    await _navigationService.PushAsync(new MeetingPage(),false);
                    _navigationService.RemoveLastPage();
                }
            }
            else if (sideBarItem.Title == "HEADERS_DECISIONS")
            {
                if (openedPage is DecisionsPage == false)
                {
                    await _navigationService.PushAsync(new DecisionsPage(),false);
                    _navigationService.RemoveLastPage();
                }
            }
            else if (sideBarItem.Title == "MORE")
            {
                if (openedPage is AccountPage == false)
                {
                    // The options are built again in the language in use now, since
                    // SelectUserOptionClicked compares the tapped text with that language.
                    FillUserDetailViewOption();
                    await _navigationService.PushAsync(new AccountPage(),false);
                    _navigationService.RemoveLastPage();
                }
            }
        }

        /// <summary>
        /// Clears every flag, so once a caller marks the next item, at most one item is selected.
        /// </summary>
        private void MakeAllSideBarUnSelected()
        {
            foreach (var item in SideBarItems)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Marks only the first item titled TITLES_MEETINGS, then stops.
        /// </summary>
        private void MakeMeetingPageSelected()
        {
            foreach (var item in SideBarItems)
            {
                if (item.Title=="TITLES_MEETINGS")
                {
                    item.IsSelected =true;
                    break;
                }
            }
        }

        /// <summary>
        /// The two "SwitchView" handlers are told apart by sender type. From MeetingListViewModel
        /// the search list is shown, and from SearchListViewModel the meeting list is shown, each
        /// hiding the other. A "SignOut" message from MinoVanService runs the full sign-out. A true
        /// "IsAppHaveInternet" value starts a comment sync through a new CommentHelper, and a false
        /// value does nothing.
        /// </summary>
        private void SubscribeMessagCenter()
        {
            MessagingCenter.Subscribe<MinoVanService>(this, "SignOut", async (sender) =>
            {
               await SignOutClicked();
            });
            MessagingCenter.Subscribe<MeetingListViewModel>(this, "SwitchView", (sender) =>
            {
                IsSearchListViewVisible = true;
                IsMeetingListViewVisible = false;
            });
            MessagingCenter.Subscribe<SearchListViewModel>(this, "SwitchView", (sender) =>
            {
                IsMeetingListViewVisible = true;
                IsSearchListViewVisible = false;
            });
            MessagingCenter.Subscribe<App,bool>(this,"IsAppHaveInternet",async(sender, _isAppHaveInternet) =>
            {
                if (_isAppHaveInternet)
                {
                    CommentHelper helper = new CommentHelper();
                    await helper.SyncComments();
                }
            });
        }

        /// <summary>
        /// Each call must name the same sender type, and the argument type where one is used (as
        /// App with bool does here), as its matching Subscribe call, or that handler stays
        /// registered. This runs in the constructor before subscribing and again in Dispose.
        /// </summary>
        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<MeetingListViewModel>(this, "SwitchView");
            MessagingCenter.Unsubscribe<SearchListViewModel>(this, "SwitchView");
            MessagingCenter.Unsubscribe<MinoVanService>(this, "ScrollToMeetingListView");
            MessagingCenter.Unsubscribe<MinoVanService>(this, "SignOut");
            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");
        }
        /// <summary>
        /// Only the message subscriptions are released; the child view models are not disposed
        /// here.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeMessagCenter();
            IsDisposed = true;
        }
    }
}
