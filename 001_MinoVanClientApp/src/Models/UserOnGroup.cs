/*
 * Groups users under a name, with the constructor creating an empty Users collection so it starts
 * non-null.
 */
using MinoVan.Client.App.ViewModels;
using System.Collections.ObjectModel;

namespace MinoVan.Client.App.Models
{
    public class UserOnGroup : BasePropertyChanged
    {
        private string _groupName;
        private ObservableCollection<User> _users;

        public string GroupName
        {
            get => _groupName;
            set
            {
                // Equals handles null on either side, so setting null twice raises nothing.
                if (Equals(_groupName, value)) return;
                _groupName = value;
                OnPropertyChanged(nameof(GroupName));
            }
        }

        public ObservableCollection<User> Users
        {
            get => _users;
            set
            {

                // Always notifies, even when the same collection is assigned again.
                _users = value;
                OnPropertyChanged(nameof(Users));

            }
        }

        public UserOnGroup()
        {
            Users = new ObservableCollection<User>();
        }

    }
}
