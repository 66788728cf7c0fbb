/*
 * Shows a block of text in a label, draws words that look like URLs as bold hyperlink spans, and
 * offers a button that switches both label and button between two named visual states. Each change
 * of Text goes through OnTextChanged, which uses GetLinks to find URLs, rebuilds the spans and
 * decides whether the button is shown. A click flips _currentState, and ToggleState pushes that
 * state to both elements. InitializeComponent must run before ToggleState because the state calls
 * need the named elements.
 */
using MinoVan.Client.App.Helpers;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadMoreReadLessControl : ContentView
    {
        public ReadMoreReadLessControl()
        {
            InitializeComponent();

            // The two state names live in one tuple, so the toggle and GoToState always use the
            // same strings.
            _states = ("ReadLess", "ReadMore");

            _currentState = _states.ReadLess;

            // Applies ReadLess to both elements at once, so the control starts collapsed before
            // any click.
            ToggleState();
        }

        private string _currentState;
        private (string ReadLess, string ReadMore) _states;

        public static BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(ReadMoreReadLessControl), default(string), propertyChanged: OnTextChanged);

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ReadMoreReadLessControl;

            if (control != null)
            {
                var text = (string)newValue;

                // Null or empty text hides the label and the button but leaves the earlier
                // formatted text in place.
                if (string.IsNullOrEmpty(text))
                {
                    control.LabelContent.IsVisible = false;
                    control.ReadMoreReadLessButton.IsVisible = false;
                }
                else
                {
                    var formattedString = new FormattedString();

                    var textLinks = GetLinks(text);

                    // Splitting on single spaces means two spaces in a row give an empty word,
                    // which still gets its own separator span.
                    string[] tempStrings = text.Split(' ');

                    foreach (string tempString in tempStrings)
                    {
                        if (textLinks.Contains(tempString))
                        {
                            // A link always gets a leading space span, even as the first word,
                            // while a plain word gets one only after earlier spans.
                            formattedString.Spans.Add(new Span() { Text = " ", FontSize = 18 });
                            formattedString.Spans.Add(new HyperlinkSpan() { Url = tempString, Text = tempString, FontAttributes = FontAttributes.Bold });
                        }
                        else
                        {
                            if (formattedString.Spans.Count > 0)
                            {
                                formattedString.Spans.Add(new Span() { Text = " ", FontSize = 18 });
                            }
                            formattedString.Spans.Add(new Span() { Text = tempString, FontSize = 18 });
                        }
                    }

                    control.LabelContent.FormattedText = formattedString;

                    control.LabelContent.IsVisible = true;

                    // The length includes spaces, so text of 155 characters or fewer never shows
                    // the button.
                    if (text.Length > 155)
                    {
                        control.ReadMoreReadLessButton.IsVisible = true;
                    }
                    else
                    {
                        control.ReadMoreReadLessButton.IsVisible = false;
                    }
                }

            }
        }

        void ToggleState()
        {
            VisualStateManager.GoToState(LabelContent, _currentState);

            VisualStateManager.GoToState(ReadMoreReadLessButton, _currentState);
        }

        private void ReadMoreReadLess_Clicked(object sender, EventArgs e)
        {
            if (LabelContent.Text == string.Empty)
                return;

            // Flips between the two names, e.g. ReadLess becomes ReadMore, before the new state is
            // applied.
            _currentState = _currentState == _states.ReadLess ? _states.ReadMore : _states.ReadLess;
            ToggleState();
        }

        private static List<string> GetLinks(string message)
        {
            var collection = new List<string>();

            var urlRegx = new Regex("((https?|ftp|file)\\://|www.)[A-Za-z0-9\\.\\-]+(/[A-Za-z0-9\\?\\&\\=;\\+!'\\(\\)\\*\\-\\._~%]*)*", RegexOptions.IgnoreCase);

            MatchCollection matches = urlRegx.Matches(message);

            foreach (Match match in matches)
            {
                collection.Add(match.Value);
            }

            return collection;
        }
    }
}
