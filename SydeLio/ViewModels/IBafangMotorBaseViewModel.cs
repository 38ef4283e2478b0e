/*
 * Declares what a Bafang motor settings view model offers: write and data frames as bytes, input
 * validation, saving under a mode text, a request model, and an editable flag.
 */
using SydeLio.Models;

namespace SydeLio.ViewModels
{
    public interface IBafangMotorBaseViewModel
    {
        public string TAG { get; }

        public byte[] getWriteFrame();

        public byte[] getDataFrame();

        public bool ValidInputs();

        public void SaveSettings(string modeText);

        public RequestModel GetRequestModel();

        public bool IsEditable { get; set; }
    }
}
