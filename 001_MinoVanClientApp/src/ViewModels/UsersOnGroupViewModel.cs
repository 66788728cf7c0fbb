/*
 * Backs a view that lists the users of the group selected on the home screen, and defines
 * UserViewModel, a selectable user wrapper. UsersOnGroupViewModel reads the group from the shared
 * MinoVanContext, fills UsersOnGroup from the current meeting's users, and sizes its header and
 * body rows by device idiom and orientation. It listens for orientation and connectivity messages
 * on MessagingCenter from construction until Dispose unsubscribes. Its commands close the users
 * view together with the meeting history view, and the back command first scrolls to the meeting
 * details.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Services;
using MinoVan.Models.Shared;

namespace MinoVan.Client.App.ViewModels
{
    public class UsersOnGroupViewModel : BasePropertyChanged, IDisposable
    {
        readonly MinoVan.Client.App.Services.ViewNavigationService _viewNavigationService;
        IPreferencesService _preferencesService;
        string _groupName;
        GridLength _viewHeaderHeight;
        GridLength _viewBodyHeight;
        UserOnGroup _usersOnGroup;
        bool _isLandScapeMode;
        bool _haveInternet;

        public bool HaveInternet
        {
            get { return _haveInternet; }
            set
            {
                _haveInternet = value;
                OnPropertyChanged(nameof(HaveInternet));
            }
        }

        public GridLength ViewHeaderHeight
        {
            get
            {
                return _viewHeaderHeight;
            }
            set
            {
                // PropertyChanged is raised only when the length differs, so setting an equal
                // value notifies nothing.
                if (!(_viewHeaderHeight.Equals(value)))
                {
                    _viewHeaderHeight = value;
                    OnPropertyChanged(nameof(ViewHeaderHeight));
                }
            }
        }

        public GridLength ViewBodyHeight
        {
            get
            {
                return _viewBodyHeight;
            }
            set
            {
                if (!(_viewBodyHeight.Equals(value)))
                {
                    _viewBodyHeight = value;
                    OnPropertyChanged(nameof(ViewBodyHeight));
                }
            }
        }

        public UserOnGroup UsersOnGroup
        {
            get { return _usersOnGroup; }
            set
            {
                _usersOnGroup = value;
                OnPropertyChanged(nameof(UsersOnGroup));
            }
        }

        public string GroupName
        {
            get { return _groupName; }
            set
            {
                _groupName = value;
                OnPropertyChanged(nameof(GroupName));
            }
        }

        public bool IsLandScapeMode
        {
            get => _isLandScapeMode;
            set
            {
                if (_isLandScapeMode == value) return;
                _isLandScapeMode = value;
                OnPropertyChanged(nameof(IsLandScapeMode));
            }
        }

        public Command CloseUsersOnGroupViewCommand { get; set; }

        public IAsyncCommand UsersOnGroupViewBackButtonCommand { get; set; }


        bool IsDisposed = false;
        public UsersOnGroupViewModel()
        {
            _preferencesService = DependencyService.Resolve<IPreferencesService>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();

            CloseUsersOnGroupViewCommand = new Command(CloseUsersOnGroupViewClicked);
            UsersOnGroupViewBackButtonCommand = new AsyncCommand(UsersOnGroupViewBackButtonClicked);

            // Unsubscribing first drops any earlier subscriptions held by this instance before
            // adding new ones. Subscriptions are keyed by subscriber, so other instances keep
            // theirs.
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();

            SetDefaultValues();
        }

        private void SetDefaultValues()
        {
            // Only Tablet and Phone get row sizes, and other idioms keep the struct's default.
            // Star values split the height in proportion: for example, 0.6 to 9.4 gives the header
            // 6 percent.
            switch (Device.Idiom)
            {
                case TargetIdiom.Tablet:
                    ViewHeaderHeight = new GridLength(0.6, GridUnitType.Star);
                    ViewBodyHeight = new GridLength(9.4, GridUnitType.Star);
                    break;
                case TargetIdiom.Phone:
                    ViewHeaderHeight = new GridLength(0.5, GridUnitType.Star);
                    ViewBodyHeight = new GridLength(9.5, GridUnitType.Star);
                    break;
            }
            // The starting connectivity comes from the shared context, and later changes arrive
            // through the IsAppHaveInternet message.
            HaveInternet = MinoVanContext.Instance.CheckConnection;
        }

        private void CloseUsersOnGroupViewClicked()
        {
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingUsersOnGroupView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingHistoryView);
        }

        async Task UsersOnGroupViewBackButtonClicked()
        {
            await _viewNavigationService.ScrollToMeetingDetailAsync();
            CloseUsersOnGroupViewClicked();
        }

        /// <summary>
        /// if users group name not equal to selecte group name from the homescreen it will change with current group name
        /// Load all User by group from current meeting
        /// </summary>
        public void LoadUsers()
        {
            // The list is rebuilt only when the selected group's name differs from the last loaded
            // name, so a repeat call for the same group keeps the current list. This check
            // compares names, while the membership test below compares Id.
            if (UsersOnGroup == null)
            {
                UsersOnGroup = new UserOnGroup();
            }
            if (UsersOnGroup.GroupName != MinoVanContext.Instance.SelectedPrincipal.Name)
            {
                UsersOnGroup.GroupName = MinoVanContext.Instance.SelectedPrincipal.Name;
                GroupName = MinoVanContext.Instance.SelectedPrincipal.Name;
                UsersOnGroup.Users.Clear();
                foreach (User user in MinoVanContext.Instance.CurrentMeeting.AllUsers)
                {
                    if (user.Groups.Count() != 0)
                    {
                        // A user is added once for each group entry whose Id matches the selected
                        // principal, so a user who lists that group twice appears twice.
                        foreach (Group item in user.Groups)
                        {
                            if (item.Id == MinoVanContext.Instance.SelectedPrincipal.Id)
                            {
                                UsersOnGroup.Users.Add(user);
                            }

                        }
                    }
                }
            }            
        }

        private void SubscribeMessagCenter()
        {
            // On phones, landscape gives the header and body star rows of 1 and 9, a 10 percent
            // header. Portrait gives a fixed 50-unit header, and the body takes the rest. On
            // tablets only IsLandScapeMode changes.
            MessagingCenter.Subscribe<ContainerViewModel, bool>(this, "IsLandscapMode", (sender, isLandScapeMode) =>
            {                
                IsLandScapeMode = isLandScapeMode;
                if (IsLandScapeMode)
                {
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        ViewHeaderHeight = new GridLength(1, GridUnitType.Star);
                        ViewBodyHeight = new GridLength(9d, GridUnitType.Star);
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


            MessagingCenter.Subscribe<App, bool>(this, "IsAppHaveInternet",
            (sender, _isAppHaveInternet) =>
            {
                HaveInternet = _isAppHaveInternet;
            });
        }

        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");
            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");
        }

        /// <summary>
        /// Removes both message subscriptions, so MessagingCenter stops calling back into this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeMessagCenter();
            IsDisposed = true;
        }
    }

    /// <summary>
    /// A User subclass that adds a Selected flag with its own change notification. The copying
    /// constructor takes only Name and Emailaddress from the given user.
    /// </summary>
    public class UserViewModel : User, INotifyPropertyChanged
    {
        private bool selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public UserViewModel()
        {
        }

        public UserViewModel(User user)
        {
            Name = user.Name;
            Emailaddress = user.Emailaddress;
        }

        public bool Selected
        {
            get => selected;
            set
            {
                // Setting the same value raises no notification.
                if (selected == value) return;
                selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
