/*
 * Groups trip detail records into runs of consecutive identical error codes and shows them as a
 * list bound to this page. Tapping a row opens an alert with that code's text from the motor
 * protocol's error table. The constructor loads that table for the protocol in settings. It then
 * walks the records once in order, closing a run when the code changes or a record without an
 * error appears.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Acr.UserDialogs;
using SydeLio.Languages;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripErrorLogPage : ContentPage
    {
        private int _tripId;
        private Dictionary<byte, string> ErrorsDefinitions = new Dictionary<byte, string>();

        public ICommand TapCommand => new Command<ErrorLogDetails>(GridElementTapped);
        private async void GridElementTapped(ErrorLogDetails log)
        {
            // Codes missing from the protocol's table are shown as "Unknown".
            string error = ErrorsDefinitions.GetValueOrDefault(log.ErrorCode, "Unknown");
            string message = $"ErrorCode: 0x{log.ErrorCodeString:X2}\n" +
                $"Protocol: {Defs.GetProtocolName(MotorProtocol)}\n\n" +
                $"Message: {error}";
            await UserDialogs.Instance.AlertAsync(message, AppResources.Info, AppResources.PopupOkAction);
        }

        private byte MotorProtocol => MySettings.Default.MotorProtocol;


        public ObservableCollection<ErrorLogDetails> Errors { get; set; }

        public TripErrorLogPage(List<TripDetailsDB> detailList)
        {
            InitializeComponent();

            BindingContext = this;

            // Loaded before the list is built so that later taps can look up messages.
            ErrorsDefinitions = Defs.GetErrorCodes(MotorProtocol);

            Errors = new ObservableCollection<ErrorLogDetails>();
            ErrorLogDetails log = null;
            foreach (var detail in detailList)
            {
                if (TripDetailsHaveError(detail))
                {
                    // A code change ends the run even without a gap, so codes 5,5,7,0,5 give three
                    // runs: (5, two occurrences), (7, one) and (5, one).
                    if (log != null && log.ErrorCode != detail.ErrorCode)
                    {
                        Errors.Add(log);
                        log = null;
                    }
                    if (log == null)
                    {
                        log = new ErrorLogDetails()
                        {
                            Start = detail.DateTime,
                            ErrorCode = detail.ErrorCode,
                            Occurrences = 0,
                            BgColor = Errors.Count % 2 == 0 ? Color.White : Color.LightGray
                        };
                    }
                    log.Occurrences++;
                    log.End = detail.DateTime;
                }
                else if (log != null)
                {
                    Errors.Add(log);
                    log = null;
                }
            }
            // Adds a run still open when the records end on an error.
            if (log != null)
            {
                Errors.Add(log);
            }
            // Needed because Errors was assigned after BindingContext was set, and the property
            // raises no change notice of its own.
            OnPropertyChanged(nameof(Errors));
        }

        private bool TripDetailsHaveError(TripDetailsDB det)
        {
            // When Util.IsBafang is set, codes 1 and 3 also count as no error, besides 0.
            return Util.IsBafang ? det.ErrorCode != 0 &&
                                   det.ErrorCode != 1 &&
                                   det.ErrorCode != 3
                                 : det.ErrorCode != 0;
        }
    }
}
