/*
 * Loads tasks on request: when a ContainerViewModel sends "LoadAllTask", the view asks its
 * TaskViewModel binding context to fetch all tasks, but only when none are loaded and the view is
 * visible.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.ViewModels;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskView : ContentView
    {
        public TaskView()
        {
            // The filter row is built by LoadDataTemplate; the task row is the app's TaskItemTemplate.
            Resources["FilterItemTemplate"] = new DataTemplate(LoadDataTemplate);
            InitializeComponent();
            // Unsubscribing before subscribing keeps at most one handler for this instance, so one
            // message triggers one fetch.
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
        }

        private void SubscribeMessagCenter()
        {
            MessagingCenter.Subscribe<ContainerViewModel>(this, "LoadAllTask", async (sender) =>
            {
                var _taskViewModel = BindingContext as TaskViewModel;
                // BindingContext must be a TaskViewModel here; an empty AllTasks and visibility
                // gate the reload.
                if (_taskViewModel.AllTasks.Count == 0 && IsVisible)
                {
                    await _taskViewModel.GetAllTasks();
                }
            });
        }

        private void UnSubscribeMessagCenter() => MessagingCenter.Unsubscribe<ContainerViewModel>(this, "LoadAllTask");

    }
}
