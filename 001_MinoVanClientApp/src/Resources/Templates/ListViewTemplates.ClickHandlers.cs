/*
 * Click handlers for the list templates in this resource dictionary. Each one casts the sender to
 * ListItemStateContainer and reads its BindingContext as a ListItem or User. It then opens the
 * matching check-in, check-out, add-member or remove-member page modally over the app's main page,
 * and removal asks for confirmation first.
 */
using MinoVan.Client.App.Utilities.Item;
using MinoVan.Client.App.Views.Group;
using MinoVan.Client.App.Views.List;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewTemplates : ResourceDictionary
    {
        #region Template Specific Actions

        async void ListItemIn_Clicked(object sender, EventArgs e)
        {
            // The direct cast throws if the sender is not a ListItemStateContainer, while the
            // as-cast below yields null when the binding context is not a ListItem.
            var parentValues = (ListItemStateContainer)sender;
            var root = parentValues.BindingContext as ListItem;
            await App.Current.MainPage.Navigation.PushModalAsync(new ListCheckIn(root, null));
        }

        async void ListItemOut_Clicked(object sender, EventArgs e)
        {
            var parentValues = (ListItemStateContainer)sender;
            var root = parentValues.BindingContext as ListItem;
            await App.Current.MainPage.Navigation.PushModalAsync(new ListCheckOut(root, null));
        }

        async void GroupMemberListAdd_Clicked(object sender, EventArgs e)
        {
            var parentValues = (ListItemStateContainer)sender;
            var root = parentValues.BindingContext as User;
            await App.Current.MainPage.Navigation.PushModalAsync(new GroupAddMember(root));
        }
        async void GroupMemberListRemove_Clicked(object sender, EventArgs e)
        {
            var parentValues = (ListItemStateContainer)sender;
            var root = parentValues.BindingContext as User;

            // DisplayAlert returns true for its accept button and false for its cancel button.
            // Here the accept text is "Cancel", so false means "Remove Member" was tapped.
            var check = await App.Current.MainPage.DisplayAlert("Remove Member", $"You are going to remove {root.FirstName} {root.LastName}! Multiple member removals need a DMS function!", "Cancel", "Remove Member");
            if(check == false)
            {
                await App.Current.MainPage.Navigation.PushModalAsync(new GroupRemoveMember(root));
            }
        }

        #endregion

    }
}
