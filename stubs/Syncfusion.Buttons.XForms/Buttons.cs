// Stands in for Syncfusion.Buttons.XForms (Syncfusion's SfButton, SfSwitch and SfSegmentedControl),
// which no registry serves here. The controls are built from Xamarin.Forms parts.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>A button whose Content (a label showing Text unless replaced) raises Clicked and runs Command when tapped.</summary>
    public class SfButton : ContentView
    {
        static BindableProperty CreateProperty<T>(string name, T defaultValue = default, BindableProperty.BindingPropertyChangedDelegate changed = null) =>
            BindableProperty.Create(name, typeof(T), typeof(SfButton), defaultValue, propertyChanged: changed);

        public static readonly BindableProperty TextProperty = CreateProperty<string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = CreateProperty(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = CreateProperty(nameof(FontSize), 14d);
        public static readonly BindableProperty FontFamilyProperty = CreateProperty<string>(nameof(FontFamily));
        public static readonly BindableProperty BorderColorProperty = CreateProperty(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = CreateProperty<double>(nameof(BorderWidth));
        public static readonly BindableProperty CornerRadiusProperty = CreateProperty<Thickness>(nameof(CornerRadius));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = CreateProperty(nameof(HorizontalTextAlignment), TextAlignment.Center);
        public static readonly BindableProperty VerticalTextAlignmentProperty = CreateProperty(nameof(VerticalTextAlignment), TextAlignment.Center);
        public static readonly BindableProperty CommandParameterProperty = CreateProperty<object>(nameof(CommandParameter), changed: (b, o, n) => ((SfButton)b).CommandCanExecuteChanged(b, EventArgs.Empty));
        public static readonly BindableProperty CommandProperty = CreateProperty<ICommand>(nameof(Command), changed: (b, o, n) =>
        {
            var button = (SfButton)b;
            if (o is ICommand old) old.CanExecuteChanged -= button.CommandCanExecuteChanged;
            if (n is ICommand now) now.CanExecuteChanged += button.CommandCanExecuteChanged;
            button.CommandCanExecuteChanged(b, EventArgs.Empty);
        });

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler Clicked;

        /// <summary>
        /// The content is a bare bound Label with no frame, so BorderColor, BorderWidth and
        /// CornerRadius are stored but never drawn. Syncfusion's SfButton renders its border and
        /// rounded corners from them.
        /// </summary>
        public SfButton()
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            label.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            label.SetBinding(Label.FontSizeProperty, new Binding(nameof(FontSize), source: this));
            label.SetBinding(Label.FontFamilyProperty, new Binding(nameof(FontFamily), source: this));
            label.SetBinding(Label.HorizontalTextAlignmentProperty, new Binding(nameof(HorizontalTextAlignment), source: this));
            label.SetBinding(Label.VerticalTextAlignmentProperty, new Binding(nameof(VerticalTextAlignment), source: this));
            Content = label;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => SendClicked();
            GestureRecognizers.Add(tap);
        }

        /// <summary>The user's tap: Clicked, then Command when it can execute.</summary>
        public void SendClicked()
        {
            if (!IsEnabled) return;
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }

        void CommandCanExecuteChanged(object sender, EventArgs e) => IsEnabled = Command?.CanExecute(CommandParameter) ?? true;
    }

    public enum SwitchVisualType { Default, Cupertino, Material, Fluent, Custom }

    public abstract class SwitchSettings : BindableObject { }

    public class OnState { }

    public class OffState { }

    /// <summary>
    /// These colours are plain properties that nothing reads, so they cannot take bindings and do
    /// not change how the switch looks. In Syncfusion's settings they style the thumb and track.
    /// </summary>
    public class DefaultSwitchSettings<T> : SwitchSettings
    {
        public Color ThumbColor { get; set; }
        public Color ThumbBorderColor { get; set; }
        public Color TrackColor { get; set; }
        public Color TrackBorderColor { get; set; }
    }

    /// <summary>A switch: every IsOn change (tap or binding) raises StateChanged and moves to visual state On or Off.</summary>
    public class SfSwitch : View
    {
        public static readonly BindableProperty IsOnProperty = BindableProperty.Create(nameof(IsOn), typeof(bool?), typeof(SfSwitch), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfSwitch)b).OnIsOnChanged((bool?)n));
        public static readonly BindableProperty VisualTypeProperty = BindableProperty.Create(nameof(VisualType), typeof(SwitchVisualType), typeof(SfSwitch), SwitchVisualType.Default);
        public static readonly BindableProperty SwitchSettingsProperty = BindableProperty.Create(nameof(SwitchSettings), typeof(SwitchSettings), typeof(SfSwitch));

        public bool? IsOn { get => (bool?)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value); }
        public SwitchVisualType VisualType { get => (SwitchVisualType)GetValue(VisualTypeProperty); set => SetValue(VisualTypeProperty, value); }
        public SwitchSettings SwitchSettings { get => (SwitchSettings)GetValue(SwitchSettingsProperty); set => SetValue(SwitchSettingsProperty, value); }

        public event EventHandler<SwitchStateChangedEventArgs> StateChanged;

        /// <summary>
        /// This switch draws nothing of its own: no thumb or track exists, and VisualType and
        /// SwitchSettings are stored but never read. Syncfusion's SfSwitch renders itself in the
        /// chosen visual type and settings colours.
        /// </summary>
        public SfSwitch()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => IsOn = IsOn != true;
            GestureRecognizers.Add(tap);
        }

        void OnIsOnChanged(bool? value)
        {
            VisualStateManager.GoToState(this, value == true ? "On" : "Off");
            StateChanged?.Invoke(this, new SwitchStateChangedEventArgs(value));
        }
    }

    public class SwitchStateChangedEventArgs : EventArgs
    {
        public SwitchStateChangedEventArgs(bool? newValue) => NewValue = newValue;
        public bool? NewValue { get; }
    }

    public enum SegmentDisplayMode { Text, Image, ImageWithText }

    public class SelectionIndicatorSettings : BindableObject
    {
        public Color Color { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int index) => Index = index;
        public int Index { get; }
    }

    /// <summary>Segments from ItemsSource; every SelectedIndex change (tap or code) raises SelectionChanged.</summary>
    public class SfSegmentedControl : View
    {
        static BindableProperty CreateProperty<T>(string name, T defaultValue = default, BindableProperty.BindingPropertyChangedDelegate changed = null) =>
            BindableProperty.Create(name, typeof(T), typeof(SfSegmentedControl), defaultValue, propertyChanged: changed);

        public static readonly BindableProperty SelectedIndexProperty = CreateProperty(nameof(SelectedIndex), -1,
            (b, o, n) => ((SfSegmentedControl)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs((int)n)));
        /// <summary>
        /// The look properties from CornerRadius to SelectionIndicatorSettings are only stored,
        /// since this view draws nothing with them.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = CreateProperty<double>(nameof(CornerRadius));
        public static readonly BindableProperty FontSizeProperty = CreateProperty(nameof(FontSize), 14d);
        public static readonly BindableProperty SegmentHeightProperty = CreateProperty(nameof(SegmentHeight), 40d);
        public static readonly BindableProperty SegmentPaddingProperty = CreateProperty<double>(nameof(SegmentPadding));
        public static readonly BindableProperty BorderColorProperty = CreateProperty(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty DisplayModeProperty = CreateProperty(nameof(DisplayMode), SegmentDisplayMode.Text);
        public static readonly BindableProperty FontColorProperty = CreateProperty(nameof(FontColor), Color.Default);
        public static readonly BindableProperty SelectionIndicatorSettingsProperty = CreateProperty<SelectionIndicatorSettings>(nameof(SelectionIndicatorSettings));

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public double SegmentHeight { get => (double)GetValue(SegmentHeightProperty); set => SetValue(SegmentHeightProperty, value); }
        public double SegmentPadding { get => (double)GetValue(SegmentPaddingProperty); set => SetValue(SegmentPaddingProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public SegmentDisplayMode DisplayMode { get => (SegmentDisplayMode)GetValue(DisplayModeProperty); set => SetValue(DisplayModeProperty, value); }
        public Color FontColor { get => (Color)GetValue(FontColorProperty); set => SetValue(FontColorProperty, value); }
        public SelectionIndicatorSettings SelectionIndicatorSettings { get => (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty); set => SetValue(SelectionIndicatorSettingsProperty, value); }

        /// <summary>
        /// Nothing reads ItemsSource: no segments are built and no tap is handled. SelectedIndex
        /// therefore changes, and SelectionChanged fires, only when code or a binding sets it,
        /// unlike Syncfusion's control, which shows a segment per item and selects on tap.
        /// </summary>
        public object ItemsSource { get; set; }
        public int VisibleSegmentsCount { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }
}
