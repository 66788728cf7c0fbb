using System.ComponentModel;
using Xamarin.Forms;

namespace MinoVan.Client.App.Trigger
{
    /// <summary>
    /// Trigger action for the password.
    /// </summary>
    /// <seealso cref="Xamarin.Forms.TriggerAction{T}" />
    public class ShowPasswordTriggerAction : TriggerAction<Button>, INotifyPropertyChanged
    {
        /// <summary>
        /// The hide password
        /// </summary>
        private bool _hidePassword = true;

        /// <summary>
        /// Gets or sets the show icon.
        /// </summary>
        /// <value>
        /// The show icon.
        /// </value>
        public string ShowIcon { get; set; }

        /// <summary>
        /// Gets or sets the hide icon.
        /// </summary>
        /// <value>
        /// The hide icon.
        /// </value>
        public string HideIcon { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [hide password].
        /// </summary>
        /// <value>
        /// <c>true</c> if [hide password]; otherwise, <c>false</c>.
        /// </value>
        public bool HidePassword
        {
            get { return _hidePassword; }
            set { if (_hidePassword != value) { _hidePassword = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HidePassword))); } }
        }

        /// <summary>
        /// Raises the <see cref="E:TriggerAction.Invoke" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        protected override void Invoke(Button sender)
        {
            // The icon shown is the one for the action the next tap will perform. While the
            // password is hidden, the show icon is displayed.
            sender.Text = HidePassword ? ShowIcon : HideIcon;
            // The toggle happens after the text is set. The setter raises PropertyChanged only on
            // a real change, so a bound Entry can follow HidePassword.
            HidePassword = !HidePassword;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
