/*
 * Turns an assist levels map model into editable strings, one AssistLevelViewModel per level, in
 * model order.
 */
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Frames;
using System.Collections.ObjectModel;
using SydeLio.MessageExtractors;

namespace SydeLio.ViewModels
{
    public class AssistLevelsMapModeViewModel : SimpleBaseViewModel
    {
        public ObservableCollection<AssistLevelViewModel> Levels { get; set; } = new ObservableCollection<AssistLevelViewModel>();

        public AssistLevelsMapModeViewModel()
        {
        }

        public AssistLevelsMapModeViewModel(AssistLevelsMapModel model)
        {

            foreach (var level in model.Levels)
            {
                var modeViewModel = new AssistLevelViewModel();
                // F0 writes whole numbers, which is the form AssistLevelsMapViewModel later parses
                // as bytes.
                modeViewModel.Current = string.Format("{0:F0}", level.Current);
                modeViewModel.Speed = string.Format("{0:F0}", level.Speed);
                Levels.Add(modeViewModel);
            }

        }
    }
}
