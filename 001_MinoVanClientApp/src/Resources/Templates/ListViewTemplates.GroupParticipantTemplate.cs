/*
 * Builds the list-row template for a group participant: one label showing an icon glyph, a space
 * and the item's bound Name. Tapping the row runs GroupParticipantCommand from the nearest
 * ancestor MeetingDetailsViewModel, passing the tapped item.
 */
using System;
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources.Templates
{
    public partial class ListViewTemplates : ResourceDictionary
    {
        private DataTemplate CreateGroupParticipantTemplate()
        {
            // The factory runs for each row created, so every row gets its own gesture and spans.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    HeightRequest = 15,
                    Margin = new Thickness(5)
                };

                var tapGesture = new TapGestureRecognizer();
                // "." binds to the row's item itself, making it the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                // The command lives on the page's view model, not on the item, so the binding
                // searches ancestors for a MeetingDetailsViewModel binding context.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                    "GroupParticipantCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MeetingDetailsViewModel))));
                layout.GestureRecognizers.Add(tapGesture);

                // These casts fail at runtime if a resource key holds a different type.
                var iconSpan = new Span
                {
                    Text = (string)FindResource("ProjectGroepIcon"),
                    FontFamily = (string)FindResource("MINOVANICONS"),
                    TextColor = (Color)FindResource("basicsColor2Accent")
                };

                var nameSpan = new Span
                {
                    TextColor = (Color)FindResource("basicsColor2Accent")
                };
                nameSpan.SetBinding(Span.TextProperty, new Binding("Name"));

                // Keeping icon and name in one label lets tail truncation cut long names with an
                // ellipsis.
                var label = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 15,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            iconSpan,
                            new Span { Text = " " },
                            nameSpan
                        }
                    }
                };

                layout.Children.Add(label);
                return layout;
            });
        }
    }
}
