using MinoVan.Client.App.Models.Comment;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.ViewModels;
using MinoVan.Models.Shared.Enums;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews;

/// <summary>
/// Class describes the "MeetingDecisionDetailView" view control
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MeetingDecisionDetailView : ContentView
{
    public MeetingDecisionDetailView()
    {
        InitializeComponent();
        BindableLayout.SetItemTemplate(CommentsList, new DataTemplate(CreateCommentItemView));
    }

    /// <summary>
    /// Clicked on edit comment button. Sets the parameters used to edit an existing comment.
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    private void EditCommentButton_Clicked(object sender, System.EventArgs e)
    {
        var context = this.BindingContext as MeetingDecisionDetailViewModel;
        var button = sender as Button;
        // The comment comes from the button's CommandParameter, so each button in the list carries
        // its own comment rather than relying on the list's selection.
        var comment = button.CommandParameter as MinoVanComment;

        EditorComment.Focus();
        EditorComment.Text = comment.Comment;

        // Only Private and Public (the two values IsCommentShared sets) map to the share flag. Any
        // other ShareType leaves IsCommentShared at whatever value it had before.
        switch (comment.ShareType)
        {
            case ShareType.Private:
                context.IsCommentShared = false;
                break;
            case ShareType.Public:
                context.IsCommentShared = true;
                break;
            default:
                break;
        }

        // The selected comment is set only after the editor text and the share flag have been
        // loaded from it.
        context.SelectedComment = comment;
    }

    /// <summary>
    /// Clicked on delete comment button. Executes command to delete selected comment.
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    private void DeleteCommentButtonClicked(object sender, EventArgs e)
    {
        var context = this.BindingContext as MeetingDecisionDetailViewModel;
        var button = sender as Button;
        var comment = button.CommandParameter as MinoVanComment;

        // The view model command performs the deletion. The comment is passed as the command
        // parameter because the view model's selected comment may refer to another comment.
        context.DeleteCommentCommand.Execute(comment);
    }

    /// <summary>
    /// Clicked on three dots in comment view. Reads the comment bound to the button.
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    private void DotsClicked(object sender, EventArgs e)
    {
        var context = this.BindingContext as MeetingDecisionDetailViewModel;
        var button = sender as Syncfusion.XForms.Buttons.SfButton;
        var comment = button.CommandParameter;
    }
}
