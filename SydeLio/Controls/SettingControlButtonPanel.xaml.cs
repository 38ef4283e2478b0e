/*
 * Shows read, write, upload or status buttons for a setting according to the control type, and
 * passes each button press on to a callback from the caller. The constructor binds the view to
 * itself and sets three visibility flags.
 */
namespace SydeLio.Controls
{
    using System;
    using SydeLio.State;
    using SydeLio.Utils;
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingControlButtonPanel : ContentView
    {
        public SettingControlButtonPanel(SettingControlType type, Action readCallback, Action writeCallback, Action uploadCallback)
        {
            this.InitializeComponent();
            // XAML bindings resolve against this panel's own flag properties.
            this.BindingContext = this;

            this.IsBafangReadWrite = (type == SettingControlType.BafangReadWrite);
            this.IsReadWrite = (type == SettingControlType.ReadWrite);
            // Upload also needs the current user's permission to update setting bytes; ViewOnly
            // leaves all three flags false.
            this.IsUpload =
                (type == SettingControlType.Upload) && AppState.Instance.CurrentUser.CanUpdateSettingBytes;

            // The flags are plain auto-properties that raise no notification themselves, so these
            // calls let existing bindings see the new values.
            OnPropertyChanged("IsBafangReadWrite");
            OnPropertyChanged("IsReadWrite");
            OnPropertyChanged("IsUpload");

            ReadCallback = readCallback;
            WriteCallback = writeCallback;
            UploadCallback = uploadCallback;
        }

        public bool IsBafangReadWrite { get; set; }
        public bool IsReadWrite { get; set; }
        public bool IsUpload { get; set; }

        public Action ReadCallback { get; set; }
        public Action WriteCallback { get; set; }
        public Action UploadCallback { get; set; }

        private void ReadButton_Pressed(object sender, EventArgs e)
        {
            // A null callback from the constructor makes this throw.
            ReadCallback();
        }
        private void WriteButton_Pressed(object sender, EventArgs e)
        {
            WriteCallback();
        }
        private void UploadButton_Pressed(object sender, EventArgs e)
        {
            UploadCallback();
        }

        protected void StatusButton_Pressed(object sender, EventArgs e)
        {
            Util.BafangStatusPopUp(false);
        }

        public enum SettingControlType
        {
            BafangReadWrite,
            ReadWrite,
            Upload,
            ViewOnly
        }
    }
}
