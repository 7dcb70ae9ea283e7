/*
 * Renders the cross-platform DvSciChart element on Android with a SciChart surface. On the first
 * element change it sets the license, creates the native chart, builds date X axes and numeric Y
 * axes, and wires pan, pinch and rollover modifiers. It then adds up to three line series fed from
 * LinePoints1 to LinePoints3. Each line's data series is filled from an observable collection and
 * kept in step by a CollectionChanged handler stored per line index, which is unhooked before a
 * new collection is hooked. Pan and pinch gestures send a clamped visible X window back to the
 * element. Axis replacement and label formatting are posted to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Views;
using View = Android.Views.View;

using SciChart.Charting.Modifiers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using SciChart.Core.Utility;
using SciChart.Drawing.Common;
using SciChart.Drawing.Canvas;
using SciChart.Charting.Visuals.PointMarkers;

using Velledex.DeltaVMobile.Resources;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.D.Droid.Custom;
using MvvmHelpers;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels;
using Java.Util;
using SciChart.Charting.Numerics.TickProviders;
using Java.Text;
using Velledex.DeltaVMobile.Utilities;

[assembly: ExportRenderer(typeof(DvSciChart), typeof(DvSciChartAndroid))]
namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class DvSciChartAndroid : ViewRenderer<DvSciChart, View>
    {
        /// <summary>
        /// Static, so the runtime license key is set once per process and shared by every renderer
        /// instance, not once per chart.
        /// </summary>
        private static bool IsLicensed = false;

        private DroidSciChart _chart;
        private DvSciChart _dvSciChart;

        private DvSciChartCustomPanModifier _PanModifier;
        private DvSciChartCustomPinchModifier _PinchModifier;
        private DvSciChartCustomRolloverModifier _RolloverModifier;

        private int _dvSciChartid;

        /// <summary>
        /// Maps a line index (0 to 2) to the collection it listens to and the handler attached to
        /// it, so UpdateLineSeries can unsubscribe that exact handler before subscribing a new one
        /// and a line never holds two live subscriptions.
        /// </summary>
        private Dictionary<int, Tuple<ObservableCollection<TrendViewModel>, NotifyCollectionChangedEventHandler>> _handlerDictionary = new Dictionary<int, Tuple<ObservableCollection<TrendViewModel>, NotifyCollectionChangedEventHandler>>();

        public DvSciChartAndroid(Android.Content.Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<DvSciChart> e)
        {
            base.OnElementChanged(e);

            // Control is only null the first time, so the chart, axes, modifiers and series are
            // built once per renderer and later element changes reuse them.
            if (Control == null)
            {
                CheckLicense();

                if (_chart != null)
                {
                    _chart = null;
                }

                CreateChart();

                var dvSciChart = e.NewElement;
                _dvSciChart = dvSciChart;
                _dvSciChartid = _dvSciChart.GetHashCode();

                // The Forms color is converted to an Android color; later changes to the same
                // property are handled in OnElementPropertyChanged.
                _chart.SetBackgroundColor(dvSciChart.ChartBackgroundColor.ToAndroid());

                CreateXAxis(dvSciChart);
                CreateYAxis(dvSciChart);

                // No modifier group is added at all when pan, pinch and rollover are all off, so
                // the chart then ignores touch gestures.
                if (dvSciChart.EnablePanZoom || dvSciChart.EnablePinchZoom || dvSciChart.EnableRollover)
                {
                    var modifiers = new List<IChartModifier>();

                    if (dvSciChart.EnableRollover)
                    {
                        _RolloverModifier = new DvSciChartCustomRolloverModifier();
                        _RolloverModifier.SetReceiveHandledEvents(true);
                        modifiers.Add(_RolloverModifier);
                        // While the rollover tooltip is showing, panning is held off by the pan
                        // modifier; when the tooltip goes away this turns panning back on.
                        _RolloverModifier.TooltipOff += (s, ev) =>
                        {
                            if (_PanModifier != null)
                            {
                                _PanModifier.TurnPanEnabled();
                            }
                        };
                    }


                    if (dvSciChart.EnablePanZoom)
                    {
                        _PanModifier = new DvSciChartCustomPanModifier();
                        // A long press on the pan modifier turns on the rollover tooltip, if rollover
                        // is enabled. When the tooltip goes off, TooltipOff above turns panning back on.
                        _PanModifier.LongPressed += (sender, args) =>
                        {
                            _RolloverModifier?.TurnOnTooltip();
                        };
                        _PanModifier.SetReceiveHandledEvents(true);

                        // A pan during an active pinch zoom is skipped here because the pinch
                        // modifier's ZoomPerformed already reports the new window, so
                        // ChangedXAxisDates runs once per gesture step instead of twice.
                        _PanModifier.PanPerformed += (sender, args) =>
                        {
                            if (_PinchModifier == null || !_PinchModifier.IsZooming)
                            {
                                ChangedXAxisDates();
                            }
                        };
                        modifiers.Add(_PanModifier);
                    }
                    else if (dvSciChart.EnableRollover)
                    {
                        // With rollover on but pan zoom off, a pan modifier is still created, here
                        // only to raise LongPressed that switches the tooltip on; it is not set to
                        // receive handled events.
                        _PanModifier = new DvSciChartCustomPanModifier();
                        _PanModifier.LongPressed += (sender, args) =>
                        {
                            _RolloverModifier.TurnOnTooltip();
                        };

                        modifiers.Add(_PanModifier);
                    }


                    if (dvSciChart.EnablePinchZoom)
                    {
                        _PinchModifier = new DvSciChartCustomPinchModifier();
                        _PinchModifier.SetReceiveHandledEvents(true);

                        _PinchModifier.ZoomPerformed += (sender, args) =>
                        {
                            ChangedXAxisDates();
                        };
                        modifiers.Add(_PinchModifier);
                    }

                    // All active modifiers go into one group, added in the order rollover, pan,
                    // pinch.
                    var modifierGroup = new ModifierGroup(modifiers.ToArray());
                    _chart.ChartModifiers.Add(modifierGroup);
                }


                if (dvSciChart.LineSeries != null)
                {
                    int lineNo = 0;
                    // Each line series is matched to a points collection by how many series the
                    // chart already has, not by its position in LineSeries. Example: with three
                    // LineSeries and LinePoints1 and LinePoints2 set but LinePoints3 null, the
                    // first two become series 0 and 1 and the third is skipped. If LinePoints1 is
                    // null the count stays 0, so no branch ever matches and no series is added.
                    foreach (var ls in dvSciChart.LineSeries)
                    {
                        if (_chart.RenderableSeries.Count == 0 && dvSciChart.LinePoints1 != null)
                        {
                            AddLineSeries(dvSciChart, ls, lineNo++, dvSciChart.LinePoints1);
                        }
                        else if (_chart.RenderableSeries.Count == 1 && dvSciChart.LinePoints2 != null)
                        {
                            AddLineSeries(dvSciChart, ls, lineNo++, dvSciChart.LinePoints2);
                        }
                        else if (_chart.RenderableSeries.Count == 2 && dvSciChart.LinePoints3 != null)
                        {
                            AddLineSeries(dvSciChart, ls, lineNo++, dvSciChart.LinePoints3);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changed X Axis Dates for Android problem with panning and zooming to show the correct dates.
        /// </summary>
        private void ChangedXAxisDates()
        {
            // Reads the first X axis's visible range after a pan or zoom and turns it into a
            // local-time window that is clamped before it is passed to the element's XAxisValues.
            // The data range of series 0 must pass MinIsntOutOfBounds first.
            if (_chart.XAxes.Count > 0)
            {
                IAxis xAxis = _chart.XAxes.First();
                IRange visibleRange = xAxis.VisibleRange;
                XyDataSeries<DateTime, double> lineData = _chart.RenderableSeries[0].DataSeries as XyDataSeries<DateTime, double>;
                if (lineData != null)
                {
                    if (MinIsntOutOfBounds(lineData?.XRange))
                    {
                        DateTime min = ((Date)visibleRange.Min).FromDate().ToLocalTime();
                        DateTime max = ((Date)visibleRange.Max).FromDate().ToLocalTime();

                        // The span is taken before any clamping, so shifting the window to end now
                        // keeps its width, and the size limits below test the original width.
                        long spanTicks = max.Ticks - min.Ticks;
                        // A window reaching past the current time is slid back so it ends at now
                        // with the same span. Example: a 1 hour window ending 10 minutes in the
                        // future becomes the hour ending now.
                        if (max > DateTime.Now)
                        {
                            max = DateTime.Now;
                            min = max.AddTicks(spanTicks * -1);
                        }

                        TimeSpan timeSpanCharting = new TimeSpan(spanTicks);
                        // Widths are held between 2 minutes and 24 hours by moving min relative to
                        // max. Example: a 90 second window becomes the 2 minutes before max; a 30
                        // hour window becomes the 24 hours before max.
                        if (timeSpanCharting.TotalMinutes < 2)
                        {
                            min = max.AddMinutes(-2);
                        }
                        if (timeSpanCharting.TotalHours > 24)
                        {
                            min = max.AddHours(-24);
                        }
                     

                        Element.XAxisValues(min, max);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the series' X range is non-null and its minimum, formatted by
        /// Java's SimpleDateFormat and parsed back into a DateTime, falls in the current year or
        /// earlier. Any formatting or parsing exception yields false, which makes ChangedXAxisDates
        /// do nothing.
        /// </summary>
        private bool MinIsntOutOfBounds(IRange lineDataXRange)
        {
            bool result = false;
            if (lineDataXRange == null)
            {
                return result;
            }
            try
            {
                SimpleDateFormat sdf = new SimpleDateFormat("yyyy-MM-dd HH:mm:ss");
                var dateString = sdf.Format(lineDataXRange.Min);
                result = DateTime.Parse(dateString).Year <= DateTime.Now.Year;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }


        /// <summary>
        /// Replaces the contents of lineData with the points in data and moves the line's
        /// CollectionChanged subscription to data. Called by AddLineSeries when a series is created
        /// and by OnElementPropertyChanged when a LinePoints collection is swapped.
        /// </summary>
        private void UpdateLineSeries(DvSciChart dvSciChart, int lineNo, XyDataSeries<DateTime, double> lineData, ObservableRangeCollection<TrendViewModel> data)
        {
            // Check to see if we are updating the first line and if so let's update the DateRange
            // This helps with the case when we navigate from one resolution to another and we need to keep them synced
            if (data.Count > 0 && lineNo == 0)
            {
                var minDate = data.Select(s => s.Timestamp).Min();
                var maxDate = data.Select(s => s.Timestamp).Max();
                CreateXAxis(dvSciChart, minDate, maxDate);
            }

            // Add the data to the chart, in place of the points of any collection the line had before
            using (_chart.SuspendUpdates())
            {
                lineData.Clear();
            }
            // The collection is copied with ToList before iterating so the loop reads a fixed
            // snapshot of the points.
            foreach (var d in data.ToList())
            {
                lineData.Append(d.Timestamp, d.Value);
            }

            // Remove the handle since we are going to replace it.
            if (_handlerDictionary.ContainsKey(lineNo))
            {
                var previousHook = _handlerDictionary[lineNo];
                previousHook.Item1.CollectionChanged -= previousHook.Item2;
                _handlerDictionary.Remove(lineNo);
            }

            // It is important to hook up and record it since we need to unhook it when called again
            NotifyCollectionChangedEventHandler handler = new NotifyCollectionChangedEventHandler((sender, args) =>
            {
                try
                {
                    ObservableRangeCollection<TrendViewModel> changedPoints = sender as ObservableRangeCollection<TrendViewModel>;
                    if (changedPoints != null)
                    {
                        using (_chart.SuspendUpdates())
                        {
                            lineData.Clear();
                        }

                        // In the case it is the first line. It will control the XAxis DateRange
                        if (lineNo == 0 && _chart.RenderableSeries.Count >= 1 && changedPoints.Count > 0)
                        {
                            var minDate = changedPoints.Select(s => s.Timestamp).Min();
                            var maxDate = changedPoints.Select(s => s.Timestamp).Max();
                            CreateXAxis(dvSciChart, minDate, maxDate);
                            CreateYAxis(dvSciChart);
                        }

                        using (_chart.SuspendUpdates())
                        {
                            List<long> timestamps = new List<long>();
                            // X values are held as Java Date objects; their millisecond time is
                            // turned back into local DateTime values truncated to whole seconds,
                            // for comparison with incoming points.
                            var stamps = (lineData.XValues as IList).ToArray();

                            for (int index = 0; index < lineData.Count; index++)
                            {
                                Date unixDate = stamps[index] as Date;
                                DateTime existingLocalTime = FromUnixTime(unixDate.Time).ToLocalTime();
                                timestamps.Add(new DateTime(existingLocalTime.Year, existingLocalTime.Month, existingLocalTime.Day, existingLocalTime.Hour, existingLocalTime.Minute, existingLocalTime.Second).Ticks);
                            }

                            foreach (var d in changedPoints)
                            {
                                // The incoming timestamp is truncated to whole seconds the same
                                // way, so a point is appended only when no existing point in
                                // lineData falls on the same second.
                                DateTime newTimestamp = new DateTime(d.Timestamp.Year, d.Timestamp.Month, d.Timestamp.Day, d.Timestamp.Hour, d.Timestamp.Minute, d.Timestamp.Second);

                                if (!timestamps.Contains(newTimestamp.Ticks))
                                {
                                    lineData.Append(d.Timestamp, d.Value);
                                }
                            }

                            // After appending, the X axis is zoomed to fit all the data in the
                            // series.
                            _chart.ZoomExtentsX();
                        }

                    }
                }
                catch (Exception)
                {
                }

            });
            // The handler is recorded together with its collection so the next call for this line
            // index can detach it from the collection it was actually attached to.
            data.CollectionChanged += handler;
            _handlerDictionary.Add(lineNo, new Tuple<ObservableCollection<TrendViewModel>, NotifyCollectionChangedEventHandler>(data, handler));

            // Set the Y axis label format for the updated data
            SetYAxisLabelFormat(_chart);
        }

        /// <summary>
        /// Treats the value as milliseconds since the Unix epoch in UTC. Example: 90000 gives the
        /// epoch plus 1 minute 30 seconds, with Kind set to Utc so ToLocalTime can convert it.
        /// </summary>
        public DateTime FromUnixTime(long unixTimeMillis)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddMilliseconds(unixTimeMillis);
        }

        private void AddLineSeries(DvSciChart dvSciChart, DvSciChartLineSeries ls, int lineNo, ObservableRangeCollection<TrendViewModel> data)
        {
            // AcceptsUnsortedData lets points be appended in whatever order the collection holds
            // them rather than requiring rising timestamps.
            var lineData = new XyDataSeries<DateTime, double>()
            {
                AcceptsUnsortedData = true
            };

            // Data is loaded and the change handler hooked before the series is added to the
            // chart.
            UpdateLineSeries(dvSciChart, lineNo, lineData, data);

            var renderableSeries = new FastLineRenderableSeries
            {
                DataSeries = lineData,
                StrokeStyle = new SolidPenStyle(ls.StrokeColor.ToAndroid(), ls.StrokeThickness)
            };

            // When a marker is given, each point is drawn as an ellipse using the marker's size,
            // stroke and fill; without one only the line is drawn.
            if (ls.Marker != null)
            {
                var pointMarker = new EllipsePointMarker();
                pointMarker.SetSize(Convert.ToInt32(ls.Marker.Width), Convert.ToInt32(ls.Marker.Height));

                var strokeStyle = new SolidPenStyle(ls.Marker.StrokeColor.ToAndroid(), true, (float)ls.Marker.StrokeThickness);
                pointMarker.StrokeStyle = strokeStyle;

                pointMarker.FillStyle = new SolidBrushStyle(ls.Marker.FillColor.ToAndroid());

                renderableSeries.PointMarker = pointMarker;
            }

            _chart.RenderableSeries.Add(renderableSeries);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (_chart == null) return;

            // A "Renderer" property change is used to detect that a different DvSciChart now feeds
            // this renderer.
            if ((e.PropertyName.Equals("Renderer")) && sender is DvSciChart)
            {
                DvSciChart dvSciChart = (DvSciChart)sender;
                // Only a sender whose hash code differs from the stored one, on a chart that has a
                // line, causes line 0 to be cleared and reloaded from LinePoints1.
                if (_dvSciChartid != sender.GetHashCode() && _chart.RenderableSeries.Count >= 1)
                {
                    _dvSciChartid = sender.GetHashCode();

                    // Erase the data in the chart
                    XyDataSeries<DateTime, double> lineData = (Control as DroidSciChart).RenderableSeries[0].DataSeries as XyDataSeries<DateTime, double>;
                    using (_chart.SuspendUpdates())
                    {
                        lineData.Clear();
                    }

                    // Update and replace the data with the new data
                    UpdateLineSeries(dvSciChart, 0, lineData, dvSciChart.LinePoints1);
                }

            }

            if (e.PropertyName == DvSciChart.ChartBackgroundColorProperty.PropertyName)
            {
                _chart.SetBackgroundColor(Element.ChartBackgroundColor.ToAndroid());

            }

            var changedChart = sender as DvSciChart;
            if (changedChart == null) return;

            // A new LinePoints collection is loaded only when its series already exists; a line
            // that was skipped when the chart was built is not created here.
            if (e.PropertyName == nameof(changedChart.LinePoints1))
            {
                if (_chart.RenderableSeries.Count >= 1)
                {
                    XyDataSeries<DateTime, double> lineData = _chart.RenderableSeries[0].DataSeries as XyDataSeries<DateTime, double>;
                    UpdateLineSeries(changedChart, 0, lineData, changedChart.LinePoints1);
                }
            }
            else if (e.PropertyName == nameof(changedChart.LinePoints2))
            {
                if (_chart.RenderableSeries.Count >= 2)
                {
                    XyDataSeries<DateTime, double> lineData = _chart.RenderableSeries[1].DataSeries as XyDataSeries<DateTime, double>;
                    UpdateLineSeries(changedChart, 1, lineData, changedChart.LinePoints2);
                }
            }
            else if (e.PropertyName == nameof(changedChart.LinePoints3))
            {
                if (_chart.RenderableSeries.Count >= 3)
                {
                    XyDataSeries<DateTime, double> lineData = _chart.RenderableSeries[2].DataSeries as XyDataSeries<DateTime, double>;
                    UpdateLineSeries(changedChart, 2, lineData, changedChart.LinePoints3);
                }
            }
            else if (e.PropertyName == nameof(changedChart.XScaleMinimum) ||
                     e.PropertyName == nameof(changedChart.XScaleMaximum))
            {
                if (_chart.XAxes.Count > 0)
                {
                    var xAxis = _chart.XAxes[0];

                    // Both X scale bounds must be set to fix the visible range. If either is null
                    // the axis goes back to AutoRange.Always, following the data.
                    if (changedChart.XScaleMinimum != null && changedChart.XScaleMaximum != null)
                    {
                        xAxis.AutoRange = AutoRange.Never;
                        xAxis.VisibleRange = new DateRange(changedChart.XScaleMinimum.Value, changedChart.XScaleMaximum.Value);
                    }
                    else
                    {
                        xAxis.AutoRange = SciChart.Charting.Visuals.Axes.AutoRange.Always;
                    }
                }
            }
            else if (e.PropertyName == nameof(changedChart.YScaleMinimum) ||
                     e.PropertyName == nameof(changedChart.YScaleMaximum) ||
                     e.PropertyName == nameof(changedChart.Y))
            {
                if (_chart.YAxes.Count > 0)
                {
                    var yAxis = _chart.YAxes[0];

                    if (changedChart.YScaleMinimum != null && changedChart.YScaleMaximum != null)
                    {
                        yAxis.AutoRange = AutoRange.Never;
                        DoubleRange yRange = new DoubleRange(changedChart.YScaleMinimum.Value, changedChart.YScaleMaximum.Value);
                        yAxis.VisibleRange = yRange;
                    }
                    else
                    {
                        yAxis.AutoRange = SciChart.Charting.Visuals.Axes.AutoRange.Always;
                    }
                }

                SetYAxisLabelFormat(_chart);
            }
        }

        /// <summary>
        /// Picks label and cursor formats for the first Y axis from the smallest and largest values
        /// across the Y scale settings and all three LinePoints collections. A missing bound
        /// becomes 0 through GetValueOrDefault. Nothing happens when the first Y axis is not a
        /// NumericAxis.
        /// </summary>
        private void SetYAxisLabelFormat(DroidSciChart chart)
        {
            IAxis yAxis = chart.YAxes.FirstOrDefault();
            NumericAxis axis = yAxis as NumericAxis;

            if (axis != null)
            {
                var min = ChartFormattingHelper.GetMinimumLinePointsValue(_dvSciChart.YScaleMinimum, _dvSciChart.LinePoints1, _dvSciChart.LinePoints2, _dvSciChart.LinePoints3).GetValueOrDefault();
                var max = ChartFormattingHelper.GetMaximumLinePointsValue(_dvSciChart.YScaleMaximum, _dvSciChart.LinePoints1, _dvSciChart.LinePoints2, _dvSciChart.LinePoints3).GetValueOrDefault();

                // The axis properties are set on the main thread. Scientific notation is only
                // switched on here when the range qualifies; it is never switched off.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (ChartFormattingHelper.ValidForSciNotation(min, max))
                    {
                        axis.ScientificNotation = ScientificNotation.E;
                    }

                    axis.CursorTextFormatting = ChartFormattingHelper.GetNumericFormatForCursor(min, max);
                    axis.TextFormatting = ChartFormattingHelper.GetNumericFormatForRange(min, max);
                });
            }
        }

        private void CheckLicense()
        {
            if (!IsLicensed)
            {
                SciChartSurface.SetRuntimeLicenseKey(SciChartLicenseInfo.GetSciChartLicense());
                IsLicensed = true;
            }
        }

        private void CreateChart()
        {
            // The new chart becomes the renderer's native control. The white one-pixel border is
            // drawn around the plotting area.
            _chart = new DroidSciChart(Context);
            _chart.RenderSurface = new RenderSurface(Context);
            SetNativeControl(_chart);
            _chart.RenderableSeriesAreaBorderStyle = new SolidPenStyle(Android.Graphics.Color.White, 1);
        }

        /// <summary>
        /// Builds one DateAxis per entry in the element's XAxis list. The element's XScaleMinimum
        /// and XScaleMaximum take precedence over the dates passed in.
        /// </summary>
        private void CreateXAxis(DvSciChart dvSciChart, DateTime? begDate = null, DateTime? endDate = null)
        {
            if (dvSciChart.XScaleMinimum != null)
            {
                begDate = dvSciChart.XScaleMinimum.Value;
            }

            if (dvSciChart.XScaleMaximum != null)
            {
                endDate = dvSciChart.XScaleMaximum.Value;
            }

            List<DateAxis> newXAxes = new List<DateAxis>();
            foreach (var xa in dvSciChart.XAxis)
            {
                // With both bounds known the axis gets a fixed visible range, AutoRange.Once and a
                // tick provider given the span in hours; for example a window from 06:00 to 12:00
                // passes 6.0. Without both bounds it gets no range, AutoRange.Never and manual
                // ticks.
                if (begDate != null && endDate != null)
                {
                    var xAxis = new DateAxis(Context)
                    {
                        DrawMinorTicks = false,
                        DrawMajorTicks = false,
                        DrawMajorBands = false,
                        DrawMinorGridLines = false,
                        DrawMajorGridLines = false,
                        DrawLabels = xa.ShowXAxis,
                        AutoRange = SciChart.Charting.Visuals.Axes.AutoRange.Once,
                        CursorTextFormatting = "dd MMM HH:mm",
                        TickProvider = new DvSciChartCustomTickProvider((endDate.Value - begDate.Value).TotalHours),
                        TextFormatting = "HH:mm",
                        VisibleRange = new DateRange(begDate.Value, endDate.Value)
                    };
                    newXAxes.Add(xAxis);
                }
                else
                {
                    var xAxis = new DateAxis(Context)
                    {
                        DrawMinorTicks = false,
                        DrawMajorTicks = true,
                        DrawMajorBands = false,
                        DrawMinorGridLines = false,
                        DrawMajorGridLines = false,
                        DrawLabels = xa.ShowXAxis,
                        AutoRange = SciChart.Charting.Visuals.Axes.AutoRange.Never,
                        AutoTicks = false,
                    };

                    newXAxes.Add(xAxis);
                }

            }

            // The axes are built right away but swapped in on the main thread. The old axes remain
            // on the chart until the posted action runs, so callers see them replaced only after
            // this call returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                _chart.XAxes.Clear();
                _chart.XAxes.AddAll(newXAxes);
            });
        }

        /// <summary>
        /// Builds one left-aligned NumericAxis per entry in the element's YAxis list. Every axis
        /// takes its grid line color and thickness from the first entry, with the thickness
        /// converted from device-independent units to pixels.
        /// </summary>
        private void CreateYAxis(DvSciChart dvSciChart)
        {
            List<NumericAxis> newYAxes = new List<NumericAxis>();
            foreach (var ya in dvSciChart.YAxis)
            {
                var yAxis = new NumericAxis(Context)
                {
                    DrawMajorGridLines = ya.ShowLabels,
                    DrawMinorGridLines = false,
                    DrawMajorBands = false,
                    DrawMajorTicks = ya.ShowLabels,
                    DrawMinorTicks = false,
                    DrawLabels = ya.ShowLabels,
                    MajorGridLineStyle = new SolidPenStyle(dvSciChart.YAxis[0].LineColor.ToAndroid(), dvSciChart.YAxis[0].LineThickness.DipToPixels(Context)),
                    AxisAlignment = SciChart.Charting.Visuals.Axes.AxisAlignment.Left,
                    LabelProvider = new DvSciChartCustomNumericLabelProvider()
                };

                // As with the X scale, both Y bounds are needed to fix the range; otherwise the
                // axis auto-ranges on every redraw.
                if (dvSciChart.YScaleMinimum != null && dvSciChart.YScaleMaximum != null)
                {
                    yAxis.AutoRange = AutoRange.Never;
                    DoubleRange yRange = new DoubleRange(dvSciChart.YScaleMinimum.Value, dvSciChart.YScaleMaximum.Value); 
                    yAxis.VisibleRange = yRange;
                }
                else
                {
                    yAxis.AutoRange = SciChart.Charting.Visuals.Axes.AutoRange.Always;
                }

                newYAxes.Add(yAxis);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                _chart.YAxes.Clear();
                _chart.YAxes.AddAll(newYAxes);
                // Label formatting runs after the new axes are added because SetYAxisLabelFormat
                // reads the chart's first Y axis; run earlier, it would format the axis about to
                // be removed.
                SetYAxisLabelFormat(_chart);
            });
        }
    }
}
