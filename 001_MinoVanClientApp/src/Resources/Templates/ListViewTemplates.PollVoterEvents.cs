/*
 * Removes a deleted voter from its poll when a poll option view model raises DeleteVoter.
 * SubscribeEvents attaches the handler to the stored root. The handler finds the voter with a
 * matching ReplacementGuid, removes it and then calls OnDisposed, which detaches the handler and
 * drops the root. Errors while attaching or detaching are reported to the crash service instead of
 * being thrown.
 */
namespace MinoVan.Client.App.Resources.Templates
{
    using MinoVan.Client.App.Core.Helpers;
    using MinoVan.Client.App.ViewModels.ScreenViewModels;
    using System;
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Class ListViewTemplates.
    /// Implements the <see cref="ResourceDictionary" />
    /// </summary>
    /// <seealso cref="ResourceDictionary" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewTemplates : ResourceDictionary
    {
        /// <summary>
        /// The root
        /// </summary>
        private PollOptionViewModel root;

        /// <summary>
        /// Called when this instance is disposed.
        /// </summary>
        public void OnDisposed()
        {
            try
            {
                this.UnsubscribeEvents();
                // Clearing root after unsubscribing makes any later call to the handler return at
                // once.
                this.root = null;
            }
            catch (Exception ex)
            {
                DependencyService.Get<ICrashService>().ReportException(ex);
            }
        }

        /// <summary>
        /// Subscribes the events.
        /// </summary>
        private void SubscribeEvents()
        {
            try
            {
                if (this.root is not null)
                {
                    // Removing before adding keeps the handler attached only once even if this
                    // runs repeatedly, because removing a handler that is not attached does
                    // nothing.
                    this.root.DeleteVoter -= this.Root_DeleteVoter;
                    this.root.DeleteVoter += this.Root_DeleteVoter;
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ICrashService>().ReportException(ex);
            }
        }

        /// <summary>
        /// Unsubscribes the events.
        /// </summary>
        private void UnsubscribeEvents()
        {
            try
            {
                if (this.root is not null)
                {
                    this.root.DeleteVoter -= this.Root_DeleteVoter;
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ICrashService>().ReportException(ex);
            }
        }

        /// <summary>
        /// Handles the DeleteVoter event of the Root control.
        /// </summary>
        private void Root_DeleteVoter(object sender, Models.Boll.Polls.PollVoterModel voter)
        {
            if (this.root is null)
            {
                return;
            }

            // Falls back to the option's Parent when Poll is null; if Parent is not a
            // PollViewModel, poll is null and nothing is removed.
            var poll = this.root.Poll ?? this.root.Parent as PollViewModel;

            if (voter is not null && poll is not null)
            {
                var voters = poll.PollVoters;
                // Voters are matched by ReplacementGuid, and only the first match is removed.
                var item = poll.PollVoters.Where(v => v.ReplacementGuid == voter.ReplacementGuid).FirstOrDefault();
                if (item is not null)
                {
                    voters.Remove(item);
                    // Assigning the same collection back passes it through the PollVoters setter
                    // after the removal.
                    poll.PollVoters = voters;
                    // After one successful removal the handler detaches itself, so later
                    // DeleteVoter events do not reach it unless it is subscribed again.
                    OnDisposed();
                }
            }
        }
    }
}
