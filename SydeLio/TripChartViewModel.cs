/*
 * Builds an OxyPlot chart of one trip's recorded detail rows, with either distance or time along
 * the bottom. The constructor sets the title, creates an empty PlotModel and runs the load command
 * at once. The load reads every row for TripId and creates nineteen line series from
 * MySettings.GraphLinesMap. It fills them point by point while four helpers fold the visible
 * values into running minimum and maximum bounds. It then appends two value axes keyed "YLeft" and
 * "YRight", one bottom axis and the series. IsBusy stops a second load from starting while one is
 * running.
 */
using SydeLio.Utils;
using SydeLio.ViewModels;
using SydeLio.Views;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using System;
using System.Diagnostics;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using DateTimeAxis = OxyPlot.Axes.DateTimeAxis;
using LinearAxis = OxyPlot.Axes.LinearAxis;

namespace SydeLio
{
    public class TripChartViewModel : SimpleBaseViewModel
    {
        /// <summary>
        /// Used only to push the settings page; the caller supplies it so this view model can
        /// navigate from the page that hosts the chart.
        /// </summary>
        public INavigation Navigation { get; set; }
        /// <summary>
        /// Created once in the constructor and filled by ExecuteLoadItemsCommand; its TextColor is
        /// taken from ThemeTextColor only at creation, so a later theme change does not recolour
        /// the model itself.
        /// </summary>
        public PlotModel Model { get; set; }
        /// <summary>
        /// Passed unchanged to App.DB_Trips.GetAllTripDetails to choose which rows are plotted.
        /// </summary>
        public int? TripId { get; set; }
        /// <summary>
        /// Chosen at construction; when true, every X value is a DateTimeAxis double built from the
        /// row's DateTime and the bottom axis is a DateTimeAxis, otherwise X is DistanceByUnit on a
        /// LinearAxis.
        /// </summary>
        private bool xAsTime;
        private bool DisplayTempIsVisible { get; set; } = true;
        /// <summary>
        /// Series and axes are matched by these keys; a series whose YAxisKey has no axis with the
        /// same Key added to Model would have no value axis to plot against.
        /// </summary>
        private const string yAxisKeyR = "YRight";
        private const string yAxisKeyL = "YLeft";
        /// <summary>
        /// Motor, battery and controller temperature readings at or above this value are left out
        /// of their series and of the axis bounds; display temperature gets no such check.
        /// </summary>
        private const int InvalidTemperature = 205;
        public Command LoadItemsCommand { get; set; }
        public Command ChartSettingsCommand { get; set; }
        /// <summary>
        /// Reads the dark-graph setting on every access, so the axes built during a load take
        /// whatever theme is set at that moment.
        /// </summary>
        public OxyColor ThemeTextColor
        {
            get
            {
                return MySettings.Default.IsDarkGraph ? OxyColors.White : OxyColors.Black;
            }
        }
        /// <summary>
        /// Follows the same dark-graph setting as ThemeTextColor, giving the opposite colour so
        /// text stays readable against the background.
        /// </summary>
        public Xamarin.Forms.Color BackgroundColor
        {
            get
            {
                return MySettings.Default.IsDarkGraph ? Xamarin.Forms.Color.Black : Xamarin.Forms.Color.White;
            }
        }

        private bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            // SetProperty stores the value and raises the change notification, so a bound busy
            // indicator follows the load.
            set { SetProperty(ref isBusy, value); }
        }

        public string Title { get; set; }

        public TripChartViewModel(INavigation navigation, int? tripId, bool xAsTime = false)
        {
            Navigation = navigation;
            // The title is picked once from the localized resources and is not refreshed if
            // xAsTime or the language changes later.
            Title = xAsTime ? LocalizationResourceManager.Instance["PageTripTimeGraphTitle"] : LocalizationResourceManager.Instance["PageTripDistanceGraphTitle"];
            TripId = tripId;
            this.xAsTime = xAsTime;
            Model = new PlotModel() { TextColor = ThemeTextColor };

            LoadItemsCommand = new Command(() => ExecuteLoadItemsCommand());
            ChartSettingsCommand = new Command(() => ExecuteChartSettingsCommand());
            // Command with a plain Action runs synchronously here, so the database read and the
            // series building happen inside the constructor, on the thread that creates the view
            // model.
            LoadItemsCommand.Execute(null);
            Log.Debug("initialize item view");
        }

        private void ExecuteChartSettingsCommand()
        {
            // PushAsync is not awaited; the command returns as soon as navigation has been
            // started.
            Navigation.PushAsync(new AppSettingsPage());
        }

        /// <summary>
        /// Builds one empty series from a graph-line setting: the colour string goes through
        /// OxyColor.Parse, and IsVisible is copied from the setting. Hidden lines are still created
        /// and filled; they are just not drawn. yAxisKey decides whether the line is scaled by the
        /// left or the right axis.
        /// </summary>
        public LineSeries NewLineSeries(Models.GraphLineInfo line, string yAxisKey = yAxisKeyL)
        {
            LineSeries newLine = new LineSeries
            {
                StrokeThickness = 1.3,
                Color = OxyColor.Parse(line.Color),
                Title = line.TranslatedLabel,
                YAxisKey = yAxisKey,
                IsVisible = line.IsVisible,
                TextColor = OxyColors.White,
            };

            return newLine;
        }

        private void ExecuteLoadItemsCommand()
        {
            // Re-entry guard: a call made while a load is running returns at once instead of
            // adding a second set of axes and series.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Altitude and ErrorCode go on the right axis, every other line on the left, and
                // the right-axis bounds are computed only from those two lines.
                LineSeries lsVoltage = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.Voltage], yAxisKey: yAxisKeyL);
                LineSeries lsCurrent = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.Current], yAxisKey: yAxisKeyL);
                LineSeries lsSpeed = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.Speed], yAxisKey: yAxisKeyL);
                LineSeries lsSpeedGps = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.SpeedGps], yAxisKey: yAxisKeyL);
                LineSeries lsAltitude = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.Altitude], yAxisKey: yAxisKeyR);
                LineSeries lsBattery = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.Battery], yAxisKey: yAxisKeyL);
                LineSeries lsDisplayTemp = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.DisplayTemp], yAxisKey: yAxisKeyL);
                LineSeries lsMotorTemp = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.MotorTemp], yAxisKey: yAxisKeyL);
                LineSeries lsBatteryTemp = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.BatteryTemp], yAxisKey: yAxisKeyL);
                LineSeries lsControllerTemp = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.ControllerTemp], yAxisKey: yAxisKeyL);
                LineSeries lsAccuracyPosition = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.AccuracyPosition], yAxisKey: yAxisKeyL);
                LineSeries lsEfficiency = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.Efficiency], yAxisKey: yAxisKeyL);
                LineSeries lsPower = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.Power], yAxisKey: yAxisKeyL);
                LineSeries lsPedalCadence = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.PedalCadence], yAxisKey: yAxisKeyL);
                LineSeries lsHumanTorque = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.HumanTorque], yAxisKey: yAxisKeyL);
                LineSeries lsHeartRate = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.HeartRate], yAxisKey: yAxisKeyL);
                LineSeries lsAssistLevel = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.AssistLevel], yAxisKey: yAxisKeyL);
                LineSeries lsAssistMode = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.AssistMode], yAxisKey: yAxisKeyL);
                LineSeries lsErrorCode = NewLineSeries(MySettings.GraphLinesMap[Enums.GraphLine.ErrorCode], yAxisKey: yAxisKeyR);

                // The stopwatch first times the database read alone, then is restarted to time
                // building the points and the two value axes.
                Stopwatch stopw = new Stopwatch();
                stopw.Start();
                var allData = App.DB_Trips.GetAllTripDetails(TripId);
                stopw.Stop();
                Log.Debug($"Trip[{TripId}] - loaded {allData.Count} points in time = {stopw.Elapsed}");

                stopw.Restart();

                // All four bounds start at zero, so the value axes always include 0. For example,
                // visible voltages of 36 to 42 alone give a left axis from 0 to 43.
                double minLeftAxis = 0.0;
                double minRightAxis = 0.0;
                double maxLeftAxis = 0.0;
                double maxRightAxis = 0.0;

                foreach (var item in allData)
                {
                    // The same X value is used for every series of a row, so all lines share one
                    // horizontal scale.
                    var distance = item.DistanceByUnit;

                    if (xAsTime)
                        distance = DateTimeAxis.ToDouble(item.DateTime);

                    // Each helper takes the running bound and returns it widened by this row's
                    // visible values; the result is fed back in on the next row.
                    minLeftAxis = GetMinLeftAxis(minLeftAxis, item);
                    minRightAxis = GetMinRightAxis(minRightAxis, item);
                    maxLeftAxis = GetMaxLeftAxis(maxLeftAxis, item);
                    maxRightAxis = GetMaxRightAxis(maxRightAxis, item);

                    lsVoltage.Points.Add(new DataPoint(distance, item.Voltage));
                    lsCurrent.Points.Add(new DataPoint(distance, item.Current));
                    lsSpeed.Points.Add(new DataPoint(distance, item.SpeedByUnit));
                    lsSpeedGps.Points.Add(new DataPoint(distance, item.SpeedGpsByUnit));
                    // Altitude is plotted only for rows with a recorded position accuracy below
                    // the configured threshold; other rows leave a gap instead of a point.
                    if (item.AccuracyPosition != null && item.AccuracyPosition < MySettings.Default.AltitudeAccuracyThreshold)
                        lsAltitude.Points.Add(new DataPoint(distance, item.AltitudeByUnit));
                    lsBattery.Points.Add(new DataPoint(distance, (double)item.BatteryPercentage));
                    lsDisplayTemp.Points.Add(new DataPoint(distance, (double)item.DisplayTempByUnit));
                    if (item.MotorTemp < InvalidTemperature)
                        lsMotorTemp.Points.Add(new DataPoint(distance, (double)item.MotorTempByUnit));
                    if (item.BatteryTemp < InvalidTemperature)
                        lsBatteryTemp.Points.Add(new DataPoint(distance, (double)item.BatteryTempByUnit));
                    if (item.ControllerTemp < InvalidTemperature)
                        lsControllerTemp.Points.Add(new DataPoint(distance, (double)item.ControllerTemp));
                    // A missing accuracy is plotted as 0 so this line has a point on every row.
                    lsAccuracyPosition.Points.Add(new DataPoint(distance, item.AccuracyPosition ?? 0d));
                    lsEfficiency.Points.Add(new DataPoint(distance, item.Efficiency));
                    // Power is divided by 10 before plotting, so a stored 2500 is drawn at 250 on
                    // the left axis.
                    lsPower.Points.Add(new DataPoint(distance, (double)item.Power / 10.0));
                    lsPedalCadence.Points.Add(new DataPoint(distance, (double)item.PedalCadence));
                    lsHumanTorque.Points.Add(new DataPoint(distance, (double)item.HumanTorque));
                    lsHeartRate.Points.Add(new DataPoint(distance, (double)item.HeartRate));
                    // Assist level and assist mode are multiplied by 10 so small step values stand
                    // out among the other left-axis lines; level 3 is drawn at 30.
                    lsAssistLevel.Points.Add(new DataPoint(distance, (double)(item.AssistLevel * 10)));
                    lsAssistMode.Points.Add(new DataPoint(distance, (double)(item.OffRoadMode * 10)));
                    lsErrorCode.Points.Add(new DataPoint(distance, (double)(item.ErrorCode)));
                }

                // The one added to Maximum keeps the axis range non-empty when no rows were loaded
                // or every visible value is 0, giving 0 to 1.
                Model.Axes.Add(new LinearAxis()
                {
                    Key = yAxisKeyR,
                    Minimum = minRightAxis,
                    Maximum = maxRightAxis + 1.0,
                    Position = AxisPosition.Right,
                    AxislineColor = ThemeTextColor,
                    TextColor = ThemeTextColor,
                    MajorGridlineColor = ThemeTextColor,
                    MinorGridlineColor = ThemeTextColor,
                    ExtraGridlineColor = ThemeTextColor,
                    MinorTicklineColor = ThemeTextColor,
                    TitleColor = ThemeTextColor,
                    TicklineColor = ThemeTextColor,
                });
                // Only the lines checked in GetMinLeftAxis and GetMaxLeftAxis set this range; the
                // other left-axis lines are drawn against it without widening it.
                Model.Axes.Add(new LinearAxis()
                {
                    Key = yAxisKeyL,
                    Minimum = minLeftAxis,
                    Maximum = maxLeftAxis + 1.0,
                    Position = AxisPosition.Left,
                    AxislineColor = ThemeTextColor,
                    TextColor = ThemeTextColor,
                    MajorGridlineColor = ThemeTextColor,
                    MinorGridlineColor = ThemeTextColor,
                    ExtraGridlineColor = ThemeTextColor,
                    MinorTicklineColor = ThemeTextColor,
                    TitleColor = ThemeTextColor,
                    TicklineColor = ThemeTextColor,
                });
                stopw.Stop();
                Log.Debug($"Adding to lines time = {stopw.Elapsed}");

                // The bottom axis has no Key, so series reach it through OxyPlot's default X axis;
                // its type must match how the X values were built in the loop above.
                if (xAsTime)
                {
                    Log.Debug($"add datetime axis");
                    Model.Axes.Add(new DateTimeAxis()
                    {
                        Position = AxisPosition.Bottom,
                        IntervalType = DateTimeIntervalType.Auto,
                        Angle = 0.0,
                        AxislineColor = ThemeTextColor,
                        TextColor = ThemeTextColor,
                        MajorGridlineColor = ThemeTextColor,
                        MinorGridlineColor = ThemeTextColor,
                        ExtraGridlineColor = ThemeTextColor,
                        MinorTicklineColor = ThemeTextColor,
                        TitleColor = ThemeTextColor,
                        TicklineColor = ThemeTextColor,
                    });
                }
                else
                {
                    Model.Axes.Add(new LinearAxis()
                    {
                        Position = AxisPosition.Bottom,
                        Angle = 0.0,
                        AxislineColor = ThemeTextColor,
                        TextColor = ThemeTextColor,
                        MajorGridlineColor = ThemeTextColor,
                        MinorGridlineColor = ThemeTextColor,
                        ExtraGridlineColor = ThemeTextColor,
                        MinorTicklineColor = ThemeTextColor,
                        TitleColor = ThemeTextColor,
                        TicklineColor = ThemeTextColor,
                    });
                }

                // Axes and series are appended to Model without clearing it first, and they are
                // added only after every point is in place.
                Model.Series.Add(lsVoltage);
                Model.Series.Add(lsCurrent);
                Model.Series.Add(lsSpeed);
                Model.Series.Add(lsSpeedGps);
                Model.Series.Add(lsAltitude);
                Model.Series.Add(lsBattery);
                Model.Series.Add(lsDisplayTemp);
                Model.Series.Add(lsMotorTemp);
                Model.Series.Add(lsBatteryTemp);
                Model.Series.Add(lsControllerTemp);
                Model.Series.Add(lsAccuracyPosition);
                Model.Series.Add(lsEfficiency);
                Model.Series.Add(lsPower);
                Model.Series.Add(lsPedalCadence);
                Model.Series.Add(lsHumanTorque);
                Model.Series.Add(lsHeartRate);
                Model.Series.Add(lsAssistLevel);
                Model.Series.Add(lsAssistMode);
                Model.Series.Add(lsErrorCode);

            }
            catch (Exception ex)
            {
                Util.sendInfoLogMessage(ex.ToString());
            }
            finally
            {
                // Resetting in finally lets a later load run even after a failure.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Raises the running left-axis maximum with each left-axis line that is visible in the
        /// settings. Example: a running 40 with visible voltage 42.1 and current 12 returns 42.1.
        /// Temperatures follow the InvalidTemperature rule, and assist level is scaled by 10 as in
        /// its series.
        /// </summary>
        private double GetMaxLeftAxis(double maxLeftAxis, Models.TripDetailsDB trip)
        {
            double maxAxis = maxLeftAxis;
            if (MySettings.GraphLinesMap[Enums.GraphLine.Voltage].IsVisible)
            {
                maxAxis = Math.Max(maxAxis, trip.Voltage);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.Current].IsVisible)
            {
                maxAxis = Math.Max(maxAxis, trip.Current);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.Speed].IsVisible)
            {
                maxAxis = Math.Max(maxAxis, trip.SpeedByUnit);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.Battery].IsVisible)
            {
                maxAxis = Math.Max(maxAxis, (double)trip.BatteryPercentage);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.DisplayTemp].IsVisible)
            {
                maxAxis = Math.Max(maxAxis, (double)trip.DisplayTemp);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.MotorTemp].IsVisible && trip.MotorTemp < InvalidTemperature)
            {
                maxAxis = Math.Max(maxAxis, (double)trip.MotorTemp);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.ControllerTemp].IsVisible && trip.ControllerTemp < InvalidTemperature)
            {
                maxAxis = Math.Max(maxAxis, (double)trip.ControllerTemp);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.BatteryTemp].IsVisible && trip.BatteryTemp < InvalidTemperature)
            {
                maxAxis = Math.Max(maxAxis, trip.BatteryTemp);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.PedalCadence].IsVisible)
            {
                maxAxis = Math.Max(maxAxis, (double)trip.PedalCadence);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.HumanTorque].IsVisible)
            {
                maxAxis = Math.Max(maxAxis, (double)trip.HumanTorque);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.HeartRate].IsVisible)
            {
                maxAxis = Math.Max(maxAxis, (double)trip.HeartRate);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.AssistLevel].IsVisible)
            {
                maxAxis = Math.Max(maxAxis, (double)(trip.AssistLevel * 10));
            }
            return maxAxis;
        }
        /// <summary>
        /// Mirror of GetMaxLeftAxis with Math.Min over the same lines and filters; since the start
        /// value is 0, the result only moves below 0 when a visible value is negative, such as a
        /// negative current.
        /// </summary>
        private double GetMinLeftAxis(double minLeftAxis, Models.TripDetailsDB trip)
        {
            double minAxis = minLeftAxis;
            if (MySettings.GraphLinesMap[Enums.GraphLine.Voltage].IsVisible)
            {
                minAxis = Math.Min(minAxis, trip.Voltage);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.Current].IsVisible)
            {
                minAxis = Math.Min(minAxis, trip.Current);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.Speed].IsVisible)
            {
                minAxis = Math.Min(minAxis, trip.SpeedByUnit);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.Battery].IsVisible)
            {
                minAxis = Math.Min(minAxis, (double)trip.BatteryPercentage);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.DisplayTemp].IsVisible)
            {
                minAxis = Math.Min(minAxis, (double)trip.DisplayTemp);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.MotorTemp].IsVisible && trip.MotorTemp < InvalidTemperature)
            {
                minAxis = Math.Min(minAxis, (double)trip.MotorTemp);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.ControllerTemp].IsVisible && trip.ControllerTemp < InvalidTemperature)
            {
                minAxis = Math.Min(minAxis, (double)trip.ControllerTemp);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.BatteryTemp].IsVisible && trip.BatteryTemp < InvalidTemperature)
            {
                minAxis = Math.Min(minAxis, trip.BatteryTemp);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.PedalCadence].IsVisible)
            {
                minAxis = Math.Min(minAxis, (double)trip.PedalCadence);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.HumanTorque].IsVisible)
            {
                minAxis = Math.Min(minAxis, (double)trip.HumanTorque);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.HeartRate].IsVisible)
            {
                minAxis = Math.Min(minAxis, (double)trip.HeartRate);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.AssistLevel].IsVisible)
            {
                minAxis = Math.Min(minAxis, (double)(trip.AssistLevel * 10));
            }
            return minAxis;
        }
        /// <summary>
        /// Widens the right-axis maximum using only altitude and error code, and each counts only
        /// if its line is visible in the settings.
        /// </summary>
        private double GetMaxRightAxis(double maxRightAxis, Models.TripDetailsDB trip)
        {
            double maxAxis = maxRightAxis;
            if (MySettings.GraphLinesMap[Enums.GraphLine.Altitude].IsVisible)
            {
                maxAxis = Math.Max(maxAxis, trip.AltitudeByUnit);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.ErrorCode].IsVisible)
            {
                maxAxis = Math.Max(maxAxis, trip.ErrorCode);
            }
            return maxAxis;
        }
        /// <summary>
        /// Lowers the right-axis minimum from altitude and error code; because the running value
        /// starts at 0, positive altitudes such as 150 to 300 leave it at 0, giving an axis from 0
        /// to 301.
        /// </summary>
        private double GetMinRightAxis(double minRightAxis, Models.TripDetailsDB trip)
        {
            double minAxis = minRightAxis;
            if (MySettings.GraphLinesMap[Enums.GraphLine.Altitude].IsVisible)
            {
                minAxis = Math.Min(minAxis, trip.AltitudeByUnit);
            }
            if (MySettings.GraphLinesMap[Enums.GraphLine.ErrorCode].IsVisible)
            {
                minAxis = Math.Min(minAxis, trip.ErrorCode);
            }
            return minAxis;
        }
    }
}
