/*
 * Shows and edits Bafang motor torque settings. Values can come from the controller, the local
 * cache or a supplied extractor, and the page can write them back. The parameterless constructor
 * builds the view model from BanfagTorqueBytes and subscribes to messenger events. The extractor
 * constructor shows a read-only profile and subscribes to nothing. Read and write buttons send
 * requests through MessageService, and the replies arrive as ByteArrayEventMessage events whose
 * names are built from TAG. A good write or read stores its frame in DBCache under BAFANG_TORQUE,
 * and each reload replaces _viewModel and rebinds the page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using SydeLio.ViewModels;
using System.Collections.Generic;
using SydeLio.Services;
using SydeLio.Models;
using SydeLio.Messages;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils;
using SydeLio.Utils.Texts;
using static SydeLio.Utils.Texts.Text;
using static SydeLio.Utils.Definitions.BafangDefinitions;
using CommunityToolkit.Mvvm.Messaging;
using System.Runtime.CompilerServices;
using SydeLio.MessageExtractors;
using System;
using System.Linq;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BafangMotorTorquePage : ContentPage, IDisplayWriteModelGenerator
    {
        /// <summary>
        /// TAG keys the subscription, the read request lookup, the error code table and the event
        /// names "Bafang" + TAG + "Write"/"Read", so changing it changes all of them together.
        /// </summary>
        protected string TAG { get; set; } = "TorqueSettings";
        public BafangMotorTorqueViewModel _viewModel { get; set; }
        
        /// <summary>
        /// Random id for each instance, logged with received messages and on unsubscribe so that
        /// separate page instances can be told apart.
        /// </summary>
        private System.Guid TAG_ID = Guid.NewGuid();
        
        /// <summary>
        /// Set only by the extractor constructor. It makes LoadSavedSettings skip the cache so the
        /// shown profile is not replaced.
        /// </summary>
        public bool IsShowingProfiles;

        private void Init() {
            InitializeComponent(); 
            Title = LocalizationResourceManager.Instance["BAFANG_TORQUE_TITLE"];
        }

        public BafangMotorTorquePage ()
        {
            Init();

            var bytes = BanfagTorqueBytes;
            BindingContext = _viewModel = new BafangMotorTorqueViewModel(bytes);

            // The subscription is keyed by TAG. UnsubscribeToMessages removes it with the same
            // key.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }



        public BafangMotorTorquePage(BafangMotorExtractor extractor)
        {
            Init();

            IsShowingProfiles = true;

            // With an invalid extractor, neither _viewModel nor BindingContext is set.
            if (extractor.IsValid) {
                _viewModel = new BafangMotorTorqueViewModel(extractor);
                _viewModel.IsEditable = false;
                BindingContext = _viewModel;
            } 
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            LoadSavedSettings();
        }

        protected void LoadSavedSettings()
        {
            if (IsShowingProfiles)
                // do not load anything
                return;

            // Null means nothing was saved, so the view model from the constructor stays in place.
            byte[] byteFromCache = DBCache.Get(DBKey.BAFANG_TORQUE);
            Util.sendInfoLogMessage("Bafang" + TAG + " cache settings " + Util.BytesToHexString(byteFromCache));

            if (byteFromCache == null)
            {
                Util.Toast("No settings saved, default loaded", duration: 2500);
                return;
            }

            var extractor = new BafangMotorExtractor(byteFromCache);
            
            if (extractor.IsValid)
            {
                _viewModel = new BafangMotorTorqueViewModel(extractor);
                BindingContext = _viewModel;
            }
            else
                Util.ToastAlert("Loading saved settings fail");
        }


        protected void ReadButton_Pressed(object sender, System.EventArgs e)
        {
            Util.sendInfoLogMessage("readBafang" + TAG + "Once");

            // The request is looked up by TAG. Its reply comes back as the "Read" event handled by
            // OnBafangRead.
            MessageService.SendOnce(Utils.Requests.Request.BafangRequestsRead[TAG]);
        }

        protected void WriteButton_Pressed(object sender, System.EventArgs e)
        {
            if (!_viewModel.HasValidInputs)
            {
                DisplayAlert("Alert", $"ValidInputs = {_viewModel.HasValidInputs}", "OK");
                return;
            }

            MessageService.SendOnce(GetDisplayWriteModels());
        }

        protected void StatusButton_Pressed(object sender, System.EventArgs e)
        {
            UserDialogs.Instance.AlertAsync(LocalizationResourceManager.Instance["BafangTorqueInfo"],
                LocalizationResourceManager.Instance["PopupInfoTitle"],
                LocalizationResourceManager.Instance["PopupOkAction"]);
        }

        

        private void OnBafangWrite(ByteArrayEventMessage message)
        {
            // The second reply byte is the status code, looked up in the table for TAG. Unknown
            // codes fall back to ERROR and get their number appended, so code 7 shows as ERROR -
            // (7). A known non-OK text gets ERROR added after it.
            string read_1 = BafangPagesErrorCodes[TAG].GetValueOrDefault(message.ReadBytes[1], ERROR);
            var result = read_1 == OK;

            if (!result && read_1 == ERROR)
                read_1 = $"{ERROR} - ({(int)message.ReadBytes[1]})";

            else if (!result)
                read_1 += " " + ERROR;

            // The frame is cached only on OK, and it is rebuilt from the current view model rather
            // than taken from the reply.
            if (result)
                DBCache.SaveSettings(DBKey.BAFANG_TORQUE, _viewModel.GetWriteFrame());

            Util.Toast("Bafang " + TAG + " write " + read_1, duration: 2500, warning: !result);
            Util.sendInfoLogMessage($"Response received from write: {Util.BytesToHexString(message.ReadBytes)}, {(int)message.ReadBytes[1]} - {read_1}");

        }

        void OnBafangRead(ByteArrayEventMessage message)
        {
            // Checks the reply for TAG and extracts the torque settings from it.
            var extractor = Util.BafangMsgReceivedConfirmation(TAG, message.ReadBytes);

            if (extractor.IsValid)
            {
                _viewModel = new BafangMotorTorqueViewModel(extractor.TorqueSettings);
                DBCache.SaveSettings(DBKey.BAFANG_TORQUE, message.ReadBytes);
                BindingContext = _viewModel;
            }

            // The live request is sent again after every read reply, valid or not.
            MessageService.SendOnce(Utils.RequestHelpers.RequestHelper.LiveRequest.Clone(null));
        }

        protected void SubscribeToMessages() {
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, async (r, m) => {
                
                // Only the write and read events for this TAG are handled. Any other event name is
                // ignored.
                if (m.Event == "Bafang" + TAG + "Write")
                {
                    Log.Debug($"{TAG} Received {m.Event} message with payload {Util.BytesToHexString(m.ReadBytes)} {TAG_ID}");
                    OnBafangWrite(m);
                }
                else if (m.Event == "Bafang" + TAG + "Read")
                {
                    Log.Debug($"{TAG} Received {m.Event} message with payload {Util.BytesToHexString(m.ReadBytes)} {TAG_ID}");
                    OnBafangRead(m);
                }

            });

            WeakReferenceMessenger.Default.Register<string>(this, (r, m) =>
            {
                // A plain string message with this text makes the page drop its subscription.
                if (m == ("UnsubscribeInBackground")) {
                    UnsubscribeToMessages();
                }
            });
        }

        private void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }

        public RequestModel[] GetDisplayWriteModels()
        {
            return new RequestModel[]
            {
                new RequestModel {
                    // The view model's write frame is wrapped in a pass-through frame. A 3-byte
                    // reply is expected, tagged with the write event name.
                    Command = Utils.FrameHelpers.FrameHelper.GetPassThroughFrame(new byte[][] { this._viewModel.GetWriteFrame() }),
                    ReceiveLength = 3,
                    MessageType = "Bafang"+TAG+"Write",
                    ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
                }
            };
        }

        /// <summary>
        /// This page expects no specific frames, so it returns an empty dictionary.
        /// </summary>
        public Dictionary<RequestModel, byte[]> GetExpectedFrames()
        {
            return new Dictionary<RequestModel, byte[]>();
        }


    }
}
