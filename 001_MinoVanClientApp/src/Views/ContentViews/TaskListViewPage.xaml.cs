/*
 * Defines a content view for one task: tapping it raises TaskViewTapped with the Task taken from
 * its TaskModel binding context. It also builds a list cell that shows a bound title and a check
 * mark that appears when the item is selected. The cell's colours, icon glyph and font come from
 * FindStaticResource, which searches this view's ancestors and then the application resources.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using MinoVan.Client.App.Control;
using MinoVan.Client.App.ViewModels.Tasks;
using MinoVan.Models.Shared;
using System;
using System.Collections.Generic;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    /// <summary>
    /// Handlers receive the Task object itself, not the view model that wraps it.
    /// </summary>
    public delegate void TaskViewTappedEvent(Objects.Task task);

    public partial class TaskView : ContentView
    {
        public TaskView()
        {
            InitializeComponent();
        }

        public event TaskViewTappedEvent TaskViewTapped;
        
        private void TaskView_Tap(object sender, EventArgs e)
        {
            // The Task is read from the TaskModel set as BindingContext; the null-conditional call
            // means nothing happens when no handler is attached.
            TaskViewTapped?.Invoke((this.BindingContext as TaskModel).Task);
        }

        /// <summary>
        /// Its bindings resolve against the cell's BindingContext, so each item must expose Title
        /// and IsSelected properties.
        /// </summary>
        private object CreateSelectableItemCell()
        {
            var grid = new Grid
            {
                HeightRequest = 50d
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // The star row fills what the 1-unit separator row leaves of the 50-unit height, so
            // the content row gets 49.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d) });

            var itemLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                Padding = new Thickness(10d, 10d, 0d, 10d)
            };
            Grid.SetRow(itemLayout, 0);

            var titleLabel = new CustomTranslatLabel
            {
                FontSize = 15d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = (Color)FindStaticResource("BlackMinoVan")
            };
            titleLabel.SetBinding(CustomTranslatLabel.TextValueProperty, new Binding("Title"));
            itemLayout.Children.Add(titleLabel);

            // EndAndExpand below pushes the mark to the right edge of the horizontal row, after
            // the title.
            var checkMarkLabel = new Label
            {
                TextColor = (Color)FindStaticResource("PrimaryColor1"),
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
                Text = (string)FindStaticResource("CheckMarkIcon"),
                FontFamily = (string)FindStaticResource("IONICONS"),
                WidthRequest = 20d,
                HeightRequest = 20d,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            checkMarkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
            itemLayout.Children.Add(checkMarkLabel);

            grid.Children.Add(itemLayout);

            var separator = new BoxView
            {
                BackgroundColor = (Color)FindStaticResource("GrayBackgroundColor")
            };
            Grid.SetRow(separator, 1);
            grid.Children.Add(separator);

            return new ViewCell
            {
                View = grid
            };
        }

        /// <summary>
        /// Resources on the nearest element win, because the walk goes from this view up through
        /// each Parent and stops at the first match; application resources are checked only after
        /// that.
        /// </summary>
        private object FindStaticResource(string key)
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value))
                    return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                return applicationValue;

            // A missing key throws instead of returning null, so the casts in the cell builder
            // never see a null value.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
