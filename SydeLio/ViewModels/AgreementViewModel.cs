/*
 * Shows an agreement text with a checkbox, and its Activate command sends the
 * RalteVanUnrestrictID28 request through MessageService only while the box is checked. Otherwise
 * it shows a toast asking the user to agree first.
 */
using SydeLio.Languages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils.Requests;
using System.Windows.Input;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    public class AgreementViewModel : SimpleBaseViewModel
    {
        public ICommand Activate { get; }
        public string AgreementText { get; } = LocalizationResourceManager.Instance["QuanovexAgreement"];
        public string LabelCheckAgreement { get; } = LocalizationResourceManager.Instance["IAgree"];

        public AgreementViewModel()
        {
            Activate = new Command(() => ActivateOffRoad());
        }

        private void ActivateOffRoad()
        {
            if (IsCheckAgreement)
            {   // unrestrict the bike
                MessageService.SendOnce(Request.RalteVanUnrestrictID28);
            } else
            {
                Utils.Util.Toast(AppResources.AgreeFirst, 2500, true);
            }

        }

        bool isCheckAgreement;
        /// <summary>
        /// Change notification is raised only when the value actually changes, so setting the same
        /// value twice does not notify the bound view.
        /// </summary>
        public bool IsCheckAgreement
        {
            get { return isCheckAgreement; }
            set
            {
                if (isCheckAgreement != value)
                {
                    isCheckAgreement = value;
                    OnPropertyChanged(nameof(IsCheckAgreement));
                }
            }
        }
    }
}
