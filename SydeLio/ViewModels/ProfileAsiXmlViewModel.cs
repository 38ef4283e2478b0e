/*
 * Shows a settings profile whose parameters come from a downloadable XML file. The constructor
 * takes the profile's first settings file, keeps its URL and the local path it maps to, and passes
 * writing and saving to flash on to AsiParamsVM. Downloading fetches the file to that path and
 * reports the result in a toast. On success it parses the file into ParamList and hands the same
 * list to AsiParamsVM.
 */
using SydeLio.Models;
using SydeLio.Parsers;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.FileHandlers;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    class ProfileAsiXmlViewModel : SimpleBaseViewModel
    {
        private string FileFullPath { get; set; }
        private string FileURL { get; set; }
        public SettingProfileListModel Profile { get; set; }

        public Command DownloadSettingsFile { get; set; }
        public Command WriteSettingsToController { get; set; }
        public Command SendCommandSaveToFlash { get; set; }

        private bool isWriteToControllerEnabled;
        public bool IsWriteToControllerEnabled
        {
            get => isWriteToControllerEnabled;
            set => SetProperty(ref isWriteToControllerEnabled, value);
        }

        public AsiParametersListViewModel AsiParamsVM { get; set; }

        private List<AsiParameterModel> asiParamsList;

        public ProfileAsiXmlViewModel(SettingProfileListModel profile, INavigation nav)
        {
            Profile = profile;
            // The null-conditional chain means a missing profile, file list or first entry leaves
            // file and FileURL null instead of throwing, and null is then passed to
            // GetFullFilePath.
            var file = Profile?.settings_files?.FirstOrDefault()?.file;
            FileURL = file?.file;
            AsiParamsVM = new AsiParametersListViewModel(nav);
            FileFullPath = FileHandler.GetFullFilePath(file?.file);
            DownloadSettingsFile = new Command(async () => { await ExecuteDownloadSettingsFile(); });
            // These commands call AsiParamsVM directly without checking
            // IsWriteToControllerEnabled.
            WriteSettingsToController = new Command(() => { AsiParamsVM.ExecuteWriteParamsToController(); });
            SendCommandSaveToFlash = new Command(() => { AsiParamsVM.ExecuteSaveToFlash(); });
        }

        public List<AsiParameterModel> ParamList
        {
            get => asiParamsList;
            set => SetProperty(ref asiParamsList, value);
        }



        public async System.Threading.Tasks.Task ExecuteDownloadSettingsFile()
        {
            Log.Debug("ExecuteDownloadSettingsFile " + FileURL);
            var downloadFileResult = await SelreVioApi.GetFile(FileURL, FileFullPath, true);
            Util.ToastResult(LocalizationResourceManager.Instance["ToastFileDownloadMsg"], downloadFileResult);
            // The flag follows the latest download result, so a failure after an earlier success
            // turns it off again. ParamList and the parameters in AsiParamsVM are left unchanged
            // on failure.
            IsWriteToControllerEnabled = downloadFileResult;
            if (downloadFileResult)
            {
                var r = AsiSettingsXmlParser.GetSettings(FileFullPath);
                // ParamList is set first so the list passed to SetParams is the same object the
                // view binds to.
                ParamList = r.ToList();
                AsiParamsVM.SetParams(ParamList);
            }
        }
    }
}
