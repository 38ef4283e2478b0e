/*
 * Presents a searchable list of ASI parameters and moves their values between the controller, XML
 * files and the screen. LoadedItems is the shared list. Import, controller reads and
 * UpdateParamValue change it in place, and each change is followed by notifications for
 * LoadedItems and FilteredItems, whose getter rebuilds a filtered copy from the current search
 * query. Controller reads and writes go out as bulk request buffers with retries. A completed
 * write sets SuccessfullWriteSettings, which ExecuteSaveToFlash requires before it asks for
 * confirmation and sends the save-to-flash request. On the Luna23 motor protocol, a password
 * request is sent before each bulk read or write.
 */
using SydeLio.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SydeLio.Models;
using SydeLio.Views;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using Xamarin.Essentials;
using SydeLio.Parsers;
using SydeLio.Services;
using SydeLio.MessageBuilders;
using SydeLio.Utils.Requests;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using SydeLio.Tasks;
using System.ComponentModel;
using System.Collections;
using SydeLio.Languages;
using Acr.UserDialogs;
using SydeLio.Utils.Extensions;

namespace SydeLio.ViewModels
{
    public class AsiParametersListViewModel : SimpleBaseViewModel
    {

        /// <summary>
        /// Master list of parameters. The filter only reads it and returns copies.
        /// </summary>
        List<AsiParameterModel> _loadedItems = new List<AsiParameterModel>();

        /// <summary>
        /// Current search text, where empty means no filtering. SetQuery turns null into empty, so
        /// FilterItem never sees null.
        /// </summary>
        string _searchQuery = "";
        public List<AsiParameterModel> LoadedItems
        {
            get
            {
                return _loadedItems;
            }
            // Replacing the list also notifies FilteredItems, because that view is computed from
            // this list and has no field of its own.
            set
            {
                if (_loadedItems != value)
                {

                    _loadedItems = value;
                    OnPropertyChanged(nameof(LoadedItems));
                    OnPropertyChanged("FilteredItems");
                }
            }
        }


        public ObservableCollection<AsiParameterModel> FilteredItems
        {
            get
            {
                // Each read builds a new collection from LoadedItems and _searchQuery, so bound
                // views see edits only after a FilteredItems notification.
                return GetFilteredItems();

            }
        }



        public AsiParametersListViewModel(INavigation nav)
        {

               // Field initializers have already run, so at this point the filtered view is an
               // empty collection.
               OnPropertyChanged("FilteredItems");




            _navigation = nav;

            Log.Debug("initialize AsiParametersListViewModel");
        }
        INavigation _navigation;







        /// <summary>
        /// Refills the existing list in place rather than replacing it, so the LoadedItems setter
        /// does not run and the notifications are raised by hand.
        /// </summary>
        public void SetParams(IList<AsiParameterModel> paramList)
        {
            LoadedItems.Clear();
            LoadedItems.AddRange(paramList);
            OnPropertyChanged(nameof(LoadedItems));
            OnPropertyChanged("FilteredItems");
            
        }


        ObservableCollection<AsiParameterModel> GetFilteredItems()
        {

            // An empty query returns a plain copy of every loaded item.
            if (_searchQuery == "")
            {

                return new ObservableCollection<AsiParameterModel>(LoadedItems);
            }


            // With a query, only the items that FilterItem accepts are kept, in their loaded
            // order.
            return new ObservableCollection<AsiParameterModel>(LoadedItems?.Where(item =>
            {
                return FilterItem(item);
            }) ?? new ObservableCollection<AsiParameterModel>());
        }









        /// <summary>
        /// Matches a case-insensitive substring of the name or description, or an exact address
        /// when the trimmed query parses as an integer. For example, the query "12" keeps address
        /// 12 and any name containing "12", while a non-numeric query leaves filterNumber at -1.
        /// The substring test uses the untrimmed query.
        /// </summary>
        bool FilterItem(AsiParameterModel item)
        {
            int filterNumber = -1;
            if (!int.TryParse(_searchQuery.Trim(), out filterNumber))
            {
                filterNumber = -1;
            }
            return item.Name.ToLower().Contains(_searchQuery.ToLower()) ||
                item.Description.ToLower().Contains(_searchQuery.ToLower()) ||
                item.Address == filterNumber;
        }

        /// <summary>
        /// Set by the write post-action to the write buffer's IsCompleted value. ExecuteSaveToFlash
        /// refuses to run while it is false.
        /// </summary>
        bool successfullWriteSettings;
        public bool SuccessfullWriteSettings
        {
            get
            {
                return successfullWriteSettings;
            }
            set => SetProperty(ref successfullWriteSettings, value);
        }




        /// <summary>
        /// Each getter creates a new Command that wraps the matching Execute method.
        /// </summary>
        public Command ExportToXMLCommand => new Command(ExecuteExportToXML);

        public Command ImportFromXMLCommand => new Command(ExecuteImportFromXML);

        public Command ReadParamsFromControllerCommand => new Command(ExecuteReadParamsFromController);

        public Command WriteParamsToControllerCommand => new Command(ExecuteWriteParamsToController);

        public Command SaveToFlashCommand => new Command(ExecuteSaveToFlash);



        /// <summary>
        /// Loads parameters from a user-picked file through AsiSettingsXmlParser and replaces the
        /// list. Cancelling the picker gives null and leaves the list unchanged.
        /// </summary>
        async void ExecuteImportFromXML()
        {

            var result = await FilePicker.PickAsync(new PickOptions { PickerTitle = "Select an ASI XML config" });
            if (result != null)
            {
                SetParams(AsiSettingsXmlParser.GetSettings(result.FullPath));
            }

        }

        void ExecuteExportToXML()
        {
            try
            {






                // Only the address and value of each parameter are exported, in LoadedItems order.
                // Names and descriptions are not written.
                List<SerializableParameter> parameters = new List<SerializableParameter>();
                foreach (var parameter in LoadedItems)
                {
                    parameters.Add(new SerializableParameter { Address = parameter.Address, Value = parameter.Value });
                }



                XmlSerializer serializer = new XmlSerializer(typeof(List<SerializableParameter>));
                var setting = new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = "  ",
                    NewLineChars = "\r\n",
                    NewLineHandling = NewLineHandling.Replace
                };
                // The name carries the build's shop name and a timestamp to the minute, so two
                // exports in the same minute share one file name in the cache directory.
                string fileName = $"{Utils.Definitions.BuildDef.ShopName}_asi_config_{DateTime.Now.ToString("yyyyMMdd_HHmm")}.xml";
                string path = Path.Combine(FileSystem.CacheDirectory, fileName);
                // Disposing the writer finishes the file before it is offered for sharing.
                using (XmlWriter xmlWriter = XmlWriter.Create(path, setting))
                {
                    xmlWriter.WriteStartDocument();
                    serializer.Serialize(xmlWriter, parameters);

                }

                Xamarin.Essentials.ShareFileRequest shareFile = new ShareFileRequest();
                shareFile.Title = "Share ASI Config";
                shareFile.File = new ShareFile(path);
                Xamarin.Essentials.Share.RequestAsync(shareFile);

                Util.Toast("Export success!");

            }
            catch (Exception exp)
            {
                // Any exception while building, writing or starting the share of the file ends
                // here with a failure toast.
                Util.ToastAlert("Export failed");
            }


        }

        AsiParameterModel _selectedItem;
        public AsiParameterModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set => SetProperty(ref _selectedItem, value);

        }


        /// <summary>
        /// Shape that XmlSerializer writes for export: one element per parameter, holding its
        /// address and value.
        /// </summary>
        public class SerializableParameter
        {
            public int Address { get; set; }
            public int Value { get; set; }
        }

        void ExecuteReadParamsFromController()
        {
            // On Luna23, the password request is sent before the bulk read is submitted.
            if (MySettings.Default.MotorProtocol == (uint)ProtocolType.Luna23)
            {

                MessageService.SendOnce(new RequestModel[1] { Request.ForwardAsiPasswordLunaWrite });
            }

            // Builds read commands for two regions, one starting at 0 and one at 256 * 7 = 1792,
            // with the same second argument. Their replies are joined in that order.
            var commands = AsiFrameBuilder.BuildMessageReadChunk256(0, 26);
            commands.AddRange(AsiFrameBuilder.BuildMessageReadChunk256(256 * 7, 26));
            RequestsBuffer requestBuffer = SydeLio.Utils.RequestHelpers.RequestHelper.GetBulkIdenticalRequests("ReadSettingsAsiFile", Request.ForwardAsiReadFileSlice, commands, true);
            requestBuffer.LoadingMessage = "Reading ASI Config...";
            requestBuffer.RetriesNumber = 3;

            // PostAction checks IsCompleted itself, so it also handles a buffer that did not
            // complete.
            requestBuffer.PostAction = (CommunicationTask commTask, RequestsBuffer reqBuffer) =>
            {
                Log.Debug($"ExecuteReadParamsFromController: {commTask?.liveReqest} {reqBuffer.HowManyCompleted}");
                if (reqBuffer.IsCompleted)
                {
                    List<byte> data = new List<byte>();
                    // Each reply loses its first 3 and last 2 bytes, and the remaining payloads
                    // are joined in request order into one byte stream.
                    foreach (var model in reqBuffer.Models.Select(m => m.Result.ReceiveBytes.SubArray(3, m.Result.ReceiveBytes.Length - 5)))
                    {
                        data.AddRange(model);
                    }
                    // Values are assigned by list position, not by address. Item i takes bytes 2i
                    // and 2i+1 as a big-endian 16-bit value: 0x01, 0x2C gives 300, and 0xFF, 0xFE
                    // gives 65534, which the short cast turns into -2.
                    for (int i = 0; i < LoadedItems.Count; i++)
                    {
                        // Stops at the first item that lacks a full byte pair. Items past that
                        // point keep their previous values.
                        if (data.Count < (2 * i) + 2)
                        {
                            Log.Debug($"Received {data.Count} bytes but were expecting {(2 * i) + 2} because of {LoadedItems.Count} LoadedItems");
                            break;
                        }
                        LoadedItems[i].Value = (short)((data[2 * i] * 256) + data[(2 * i) + 1]);
                    }
                    OnPropertyChanged(nameof(LoadedItems));
                    OnPropertyChanged("FilteredItems");

                }
                Util.ToastResult("Asi Settings Read", reqBuffer.IsCompleted, 2500);

            };

            MessageService.SendBulkOnce(requestBuffer);
        }


        /// <summary>
        /// Splits LoadedItems with Slice(256), builds write frames for each chunk in order, and
        /// sends them all as one bulk buffer with three retries.
        /// </summary>
        public void ExecuteWriteParamsToController()
        {

            var chunks = LoadedItems.Slice(256);

            List<byte[]> commands = new List<byte[]>();
            foreach (var chunk in chunks)
            {
                commands.AddRange(AsiFrameBuilder.BuildMessageWriteChunk256(chunk, 26));
            }

            var requestsBuffer = SydeLio.Utils.RequestHelpers.RequestHelper.GetBulkIdenticalRequests("WriteSettingsAsiFile", Request.ForwardAsiWriteFileSlice, commands, true);
            requestsBuffer.LoadingMessage = LocalizationResourceManager.Instance["LoadingWriteASIConfig"];
            requestsBuffer.RetriesNumber = 3;
            requestsBuffer.PostAction = (commTask, requestBuffer) =>
            {
                // A failed write clears the flag again, so save-to-flash reflects only the latest
                // write.
                SuccessfullWriteSettings = requestBuffer.IsCompleted;
                Util.ToastResult("Asi Settings Write", requestBuffer.IsCompleted, 2500);
            };


            // As in the read path, the Luna23 password request is sent before the bulk buffer.
            if (MySettings.Default.MotorProtocol == (uint)ProtocolType.Luna23)
            {

                MessageService.SendOnce(new RequestModel[1] { Request.ForwardAsiPasswordLunaWrite });
            }

            MessageService.SendBulkOnce(requestsBuffer);
        }






        /// <summary>
        /// Saving to flash needs a completed write from this view model plus the user's
        /// confirmation. If either is missing, the method returns without sending anything.
        /// </summary>
        public async void ExecuteSaveToFlash()
        {
            if (!SuccessfullWriteSettings)
            {
                Util.Toast(LocalizationResourceManager.Instance["ToastWriteSettingsFirst"], 2500, true);
                return;
            }

            bool confirmation = await UserDialogs.Instance.ConfirmAsync(AppResources.AsiXmlWarningText, AppResources.Warning, AppResources.PopupOkAction, AppResources.PopupCancelAction);

            if (confirmation == false)
            {
                Log.Debug("User rejected the warning for writing to controller");
                return;
            }
            MessageService.SendOnce(new RequestModel[1] { Request.ForwardAsiSaveToFlashWrite });
        }



        public void OpenDetailPage(AsiParameterDetailPage page)
        {
            _navigation.PushAsync(page);
        }

        public void UpdateParamValue(UInt16 address, short val)
        {

            // Takes the first parameter with this address, then raises the same notifications as a
            // full reload so the filtered view is rebuilt.
            var entry = LoadedItems.Find(p => p.Address == address);
            entry.Value = val;
            OnPropertyChanged(nameof(LoadedItems));
            OnPropertyChanged("FilteredItems");
            
        }


        public void SetQuery(string query)
        {
            // Null is stored as empty, which GetFilteredItems treats as no filter.
            if (query == null)
            {
                query = "";
            }
            _searchQuery = query;
            OnPropertyChanged("FilteredItems");
        }


    }
}
