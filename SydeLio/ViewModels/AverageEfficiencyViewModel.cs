/*
 * Builds a Microcharts line chart of efficiency history for display. The constructor turns the
 * model's fixed-size efficiency list into chart entries, flags only the first one, and shares that
 * collection with the chart.
 */
using Microcharts;
using SkiaSharp;
using SydeLio.Models;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using SydeLio.Utils.DBCaches;

namespace SydeLio.ViewModels
{
    public class AverageEfficiencyViewModel : SimpleBaseViewModel
    {
        public ObservableCollection<ChartEntry> Entries { get; set; }
        public LineChart Chart { get; set; }



        public AverageEfficiencyViewModel() : this(new AverageEfficiencyModel())
        {

        }
        public AverageEfficiencyViewModel(AverageEfficiencyModel model)
        {

            Entries = InitEntries(model.Efficiencies);

            Chart = new LineChart()
            {
                Entries = Entries,
                LabelOrientation = Orientation.Vertical,
                ValueLabelOrientation = Orientation.Vertical,
                LabelTextSize = 40,
                BackgroundColor = SKColors.Transparent
            };

        }
        public void UpdateChartViewModel()
        {
            // Only raises change notifications and does not rebuild the entries, so any new data
            // must already be in the shared collection.
            OnPropertyChanged(nameof(Entries));
            OnPropertyChanged(nameof(Chart));
        }

        public ObservableCollection<ChartEntry> InitEntries(FixedSizeList<EfficiencyModel> avgEffModel)
        {
            var entries = new ObservableCollection<ChartEntry>();
            // isFirst is true only for the first entry in list order, which lets
            // EfficiencyChartEntry treat that entry differently.
            bool isFirst = true;
            foreach (var effModel in avgEffModel)
            {
                entries.Add(new EfficiencyChartEntry(effModel, isFirst));
                isFirst = false;
            }
            return entries;
        }
    }
}
