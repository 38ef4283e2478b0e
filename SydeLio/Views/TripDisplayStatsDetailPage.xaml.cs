/*
 * Shows odometer, trip and three per-battery statistics as formatted label texts. The model comes
 * either from a caller or from raw bytes decoded by DisplayStatsExtractor. Both constructors build
 * a view model from that first model and then call SetTexts. While the page is visible,
 * OnAppearing hands SubscribeToMessages to MessagingCenterHelper. Each incoming
 * "DisplayStatsReadAuto" byte payload is then decoded the same way and redrawn through SetTexts.
 * Later payloads only replace label texts: TripSummary and the view model keep the model the page
 * was opened with.
 */
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.MessageExtractors;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Frames;
using Frame = SydeLio.Utils.Frames.Frame;
using SydeLio.ViewModels;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SydeLio.Views
{
  public partial class TripDisplayStatsDetailPage : ContentPage
  {
    TripDisplayStatsDetailsDB TripSummary;
    readonly TripDisplayStatsDetailViewModel _viewModel;
    /// <summary>
    /// Per-instance id appended to log lines, so messages from separate instances of this page can
    /// be told apart.
    /// </summary>
    Guid TAG_ID = Guid.NewGuid();
    static string TAG = "TripDisplayStatsDetailPage";

    public TripDisplayStatsDetailPage(TripDisplayStatsDetailsDB tripSummary)
    {
      InitializeComponent();

      // A null summary falls back to a model built from Defs.DisplayStatsDefault, so SetTexts and
      // the view model always receive an instance.
      if (tripSummary == null)
      {
        tripSummary = new TripDisplayStatsDetailsDB(Defs.DisplayStatsDefault);
      }

      TripSummary = tripSummary;

      BindingContext = _viewModel = new TripDisplayStatsDetailViewModel(TripSummary);

      SetTexts(tripSummary);
    }

    public TripDisplayStatsDetailPage(byte[] itemBytes)
    {
      InitializeComponent();

      // Decodes the bytes the same way as live messages in SubscribeToMessages, so the opening
      // values and later updates share one parsing path.
      var message = new DisplayStatsExtractor(itemBytes, 2);
      TripDisplayStatsDetailsDB readDetails = new TripDisplayStatsDetailsDB(message.Extract);

      TripSummary = readDetails;

      BindingContext = _viewModel = new TripDisplayStatsDetailViewModel(TripSummary);

      SetTexts(readDetails);
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();

      // OnDisappearing undoes this with the same TAG, so updates arrive only while the page is on
      // screen.
      MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();

      MessagingCenterHelper.Unsubscribe(TAG, this);
    }

    /// <summary>
    /// Writes every label from one model. Raw fields are scaled by a fixed 0.1 or by the frame's
    /// per-signal Ratio, and distances and speeds go through UnitsModel for the chosen units. Most
    /// values use InvariantCulture, so the decimal point is always ".".
    /// </summary>
    void SetTexts(TripDisplayStatsDetailsDB model)
    {
      // ODOTime is read as hours and TripTime as minutes. For example, TripTime 135 gives
      // TotalHours 2.25, Floor gives 2, and Minutes gives 15, so the text is "2:15".
      TimeSpan timeODO = TimeSpan.FromHours(model.ODOTime);
      TimeSpan timeTrip = TimeSpan.FromMinutes(model.TripTime);
      // The "0" format rounds instead of truncating, so 12.6 hours shows as "13".
      TimeODO.Text = $"{timeODO.TotalHours:0}";
      TimeTrip.Text = $"{Math.Floor(timeTrip.TotalHours):0}:{timeTrip.Minutes:00}";
      // A raw value of 1234 scaled by 0.1 shows as "123.4".
      EnergyODO.Text = $"{(model.ODOEnergy * 0.1).ToString("F1", CultureInfo.InvariantCulture)}";
      EnergyTrip.Text = $"{model.TripEnergy.ToString("F0", CultureInfo.InvariantCulture)}";
      CapacityODO.Text = $"{(model.ODOCapacity * Frame.DisplayStatsId0BV02.ODOCapacity.Ratio).ToString("F0", CultureInfo.InvariantCulture)}";
      CapacityTrip.Text = $"{(model.TripCapacity * Frame.DisplayStatsId0BV02.TripCapacity.Ratio).ToString("F1", CultureInfo.InvariantCulture)}";
      // The odometer distance includes OdoDistanceOffset, which also gets its own label below.
      DistanceODO.Text = $"{UnitsModel.GetDistance(model.ODODistance + model.OdoDistanceOffset).ToString("F0", CultureInfo.InvariantCulture)}";
      DistanceTrip.Text = $"{UnitsModel.GetDistance(model.TripDistanceKM).ToString("F1", CultureInfo.InvariantCulture)}";
      // Efficiency and speed averages can come back infinite from UnitsModel, and GetDashedStr
      // shows those as "-" instead of "∞".
      AvgEfficiencyODO.Text = GetDashedStr(UnitsModel.GetEfficiency(model.ODOAvgEfficiency));
      AvgEfficiencyTrip.Text = GetDashedStr(UnitsModel.GetEfficiency(model.TripAvgEfficiency));
      AvgSpeedODO.Text = GetDashedStr(UnitsModel.GetSpeed(model.ODOAvgSpeed));
      AvgSpeedTrip.Text = GetDashedStr(UnitsModel.GetSpeed(model.TripAvgSpeed));
      OdoDistanceOffset.Text = $"{UnitsModel.GetDistance(model.OdoDistanceOffset).ToString("F0")}";
      MaxSpeedTrip.Text = $"{UnitsModel.GetSpeed(model.TripMaxSpeed).ToString("F1")}";
      EnergyBattery1.Text = $"{(model.Battery0Energy * 0.1).ToString("F1", CultureInfo.InvariantCulture)}";
      EnergyBattery2.Text = $"{(model.Battery1Energy * 0.1).ToString("F1", CultureInfo.InvariantCulture)}";
      EnergyBattery3.Text = $"{(model.Battery2Energy * 0.1).ToString("F1", CultureInfo.InvariantCulture)}";
      CapacityBattery1.Text = $"{(model.Battery0Capacity * Frame.DisplayStatsId0BV02.Battery0Capacity.Ratio).ToString("F0", CultureInfo.InvariantCulture)}";
      CapacityBattery2.Text = $"{(model.Battery1Capacity * Frame.DisplayStatsId0BV02.Battery1Capacity.Ratio).ToString("F0", CultureInfo.InvariantCulture)}";
      CapacityBattery3.Text = $"{(model.Battery2Capacity * Frame.DisplayStatsId0BV02.Battery2Capacity.Ratio).ToString("F0", CultureInfo.InvariantCulture)}";
      DistanceBattery1.Text = $"{UnitsModel.GetDistance(model.Battery0Distance).ToString("F0", CultureInfo.InvariantCulture)}";
      DistanceBattery2.Text = $"{UnitsModel.GetDistance(model.Battery1Distance).ToString("F0", CultureInfo.InvariantCulture)}";
      DistanceBattery3.Text = $"{UnitsModel.GetDistance(model.Battery2Distance).ToString("F0", CultureInfo.InvariantCulture)}";
      CyclesBattery1.Text = $"{(model.Battery0Cycles * Frame.DisplayStatsId0BV02.Battery0Cycles.Ratio).ToString("F1", CultureInfo.InvariantCulture)}";
      CyclesBattery2.Text = $"{(model.Battery1Cycles * Frame.DisplayStatsId0BV02.Battery1Cycles.Ratio).ToString("F1", CultureInfo.InvariantCulture)}";
      CyclesBattery3.Text = $"{(model.Battery2Cycles * Frame.DisplayStatsId0BV02.Battery2Cycles.Ratio).ToString("F1", CultureInfo.InvariantCulture)}";
      LowFilterRseriesBattery1.Text = $"{(model.Battery0LowFilterRseries * Frame.DisplayStatsId0BV02.Battery0LowFilterRseries.Ratio).ToString("F0", CultureInfo.InvariantCulture)}";
      LowFilterRseriesBattery2.Text = $"{(model.Battery1LowFilterRseries * Frame.DisplayStatsId0BV02.Battery1LowFilterRseries.Ratio).ToString("F0", CultureInfo.InvariantCulture)}";
      LowFilterRseriesBattery3.Text = $"{(model.Battery2LowFilterRseries * Frame.DisplayStatsId0BV02.Battery2LowFilterRseries.Ratio).ToString("F0", CultureInfo.InvariantCulture)}";
    }

    /// <summary>
    /// Returns "-" for positive or negative infinity. Any other value, NaN included, is formatted
    /// with one decimal in InvariantCulture.
    /// </summary>
    internal string GetDashedStr(double value)
    {
      return double.IsInfinity(value) ? "-" : $"{value.ToString("F1", CultureInfo.InvariantCulture)}";
    }

    private void SubscribeToMessages()
    {
      // Registers this page as the recipient of ByteArrayEventMessage. The handler ignores every
      // event name except "DisplayStatsReadAuto".
      WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, message) =>
      {
        if (message.Event == "DisplayStatsReadAuto")
        {
          Log.Debug($"{TAG} Received {message.Event} message with payload {SydeLio.Utils.Util.BytesToHexString(message.ReadBytes)} {TAG_ID}");

          var extractor = new DisplayStatsExtractor(message.ReadBytes, 2);
          TripDisplayStatsDetailsDB readDetails = new TripDisplayStatsDetailsDB(extractor.Extract);

          // Only the labels are refreshed; TripSummary and _viewModel are not replaced.
          SetTexts(readDetails);
        }
      });
    }
  }
}
