/*
 * Backs the log screen: a list of log lines, sending a hand-typed frame, clearing or exporting the
 * log file, sharing the database files, and toggling the display connection and live log. Picking
 * a frame type fills the hex bytes and receive length fields from that frame's request;
 * ExecuteSendCommand parses those fields and sends a copy of the request with them. The connection
 * toggle only sends string messages through WeakReferenceMessenger for other code to act on.
 */
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using CommunityToolkit.Mvvm.Messaging;
using Xamarin.Essentials;
using SydeLio.Utils.Extensions;

namespace SydeLio
{
    /// <summary>
    /// Log screen: shows log lines, sends a typed frame, clears or exports the log file, shares the
    /// database files, and toggles the display connection and the live log.
    /// </summary>
    public class LogLinesViewModel : SimpleBaseViewModel
    {
        /// <summary>
        /// Random per instance, added to log lines to tell instances apart.
        /// </summary>
        private Guid TAG_ID = Guid.NewGuid();

        /// <summary>
        /// Starts on the default frame, with the text fields holding its command as hex and its
        /// receive length.
        /// </summary>
        PickerLogFrame selectedLogFrameType = Defs.LogFrameTypeDefault;
        public string sendBytesText = Defs.LogFrameTypeDefault.Request.Command.HexStr();
        public string receiveLengthText = Defs.LogFrameTypeDefault.Request.ReceiveLength.ToString();
        public ObservableCollection<LogMessage> Items { get; set; }

        public IList<PickerLogFrame> LogFrameTypeList => Defs.LogFrameTypeEntries;

        public LogLinesViewModel()
        {
            Items = new ObservableCollection<LogMessage>();
            Log.Debug("initialize item view");
        }

        /// <summary>
        /// Each read of a command property builds a new Command.
        /// </summary>
        public Command ClearLogCommand
        {
            get
            {
                return new Command(ExecuteClearLogCommand);
            }
        }

        public Command DownloadLogCommand
        {
            get
            {
                return new Command(ExecuteDownloadLogCommand);
            }
        }

        public Command ToggleConnectionCommand
        {
            get
            {
                return new Command(ExecuteToggleConnectionCommand);
            }
        }

        public Command SendCommand
        {
            get
            {
                return new Command(ExecuteSendCommand);
            }
        }

        /// <summary>
        /// Clears both the list shown on screen and the stored log file.
        /// </summary>
        void ExecuteClearLogCommand()
        {
            Items?.Clear();
            LogFile.Clear();
        }

        private static string TAG = "LogLinesViewModel";

        async void ExecuteDownloadLogCommand()
        {
            Log.Debug($"{TAG} DownloadLog_Clicked {TAG_ID}");
            await LogFile.Export();
        }

        /// <summary>
        /// Sends "DisconnectMessage" when connected and "Connect" otherwise, to any recipients
        /// registered for string messages.
        /// </summary>
        void ExecuteToggleConnectionCommand()
        {
            if (Util.IsConnected)
            {
                WeakReferenceMessenger.Default.Send("DisconnectMessage");
            } else
            {
                WeakReferenceMessenger.Default.Send("Connect");
            }
        }


        /// <summary>
        /// Sends the typed bytes as the picked frame's request, expecting the typed number of reply
        /// bytes; the request and its reply show as a log line.
        /// </summary>
        void ExecuteSendCommand()
        {
            // Starting at empty and -1 makes a parse failure land in the invalid-input check
            // below.
            byte[] command = { };
            int receiveLength = -1;
            try
            {
                command = SendBytesText.HexBytes();
                // An empty length field stands for 0, as the picker fills it.
                receiveLength = ReceiveLengthText == "" ? 0 : int.Parse(ReceiveLengthText);
            }
            catch (Exception e)
            {
                Log.Debug($"{TAG} Send conversion failed {e.Message} {TAG_ID}");
            }
            // HexBytes gives no bytes when a token is not a hex pair.
            if (command.Length == 0 || receiveLength < 0)
            {
                Util.ToastAlert(LocalizationResourceManager.Instance["PopupInvalidInputs"]);
                return;
            }
            // Works on a Clone of the picked request rather than on its own Request object.
            var request = SelectedLogFrameType.Request.Clone();
            request.Command = command;
            request.ReceiveLength = receiveLength;
            MessageService.SendOnce(request);
        }

        /// <summary>
        /// Live frames show in the log while this is on; stored with the other settings.
        /// </summary>
        public bool ShowLiveLog
        {
            get => MySettings.Default.ShowLiveLog;
            set
            {
                // Settings are saved and the change raised only when the value actually changes.
                if (MySettings.Default.ShowLiveLog != value)
                {
                    MySettings.Default.ShowLiveLog = value;
                    StoredSettings.Save(nameof(ShowLiveLog));
                    OnPropertyChanged(nameof(ShowLiveLog));
                }
            }
        }

        public PickerLogFrame SelectedLogFrameType {
            get => selectedLogFrameType;
            set
            {
                // The text fields are refilled from the new frame before it is stored; a zero
                // receive length shows as an empty field.
                if (selectedLogFrameType != value)
                {
                    string receiveLengthText = value.Request.ReceiveLength.ToString();
                    if (value.Request.ReceiveLength == 0)
                    {
                        receiveLengthText = "";
                    }
                    ReceiveLengthText = receiveLengthText;
                    SendBytesText = Util.BytesToHexString(value.Request.Command);
                    selectedLogFrameType = value;
                    OnPropertyChanged(nameof(SelectedLogFrameType));
                }
            }
        }

        public string SendBytesText
        {
            get => sendBytesText;
            set
            {
                if (sendBytesText != value)
                {
                    sendBytesText = value;
                    OnPropertyChanged(nameof(SendBytesText));
                }
            }
        }

        public string ReceiveLengthText
        {
            get => receiveLengthText;
            set
            {
                if (receiveLengthText != value)
                {
                    receiveLengthText = value;
                    OnPropertyChanged(nameof(ReceiveLengthText));
                }
            }
        }

        public Command DownloadDBSettingsCommand
        {
            get
            {
                return new Command(async () => await ExecuteDownloadDBCommand(App.DB_Settings.DBFile));
            }
        }

        public Command DownloadDBTripsCommand
        {
            get
            {
                return new Command(async () => await ExecuteDownloadDBCommand(App.DB_Trips.DBFile));
            }
        }

        /// <summary>
        /// Opens the platform share sheet for the given database file path.
        /// </summary>
        async Task ExecuteDownloadDBCommand(string dbFile)
        {
            Log.Debug("Exporting log file " + dbFile);
            var request = new ShareFileRequest
            {
                Title = "SydeLio DB download",
                File = new ShareFile(dbFile)
            };
            await Share.RequestAsync(request);
            Log.Debug("Exported db file: " + dbFile);
        }
    }
}
