/*
 * Wraps a chart in a Xamarin.Forms ContentView and exposes its settings as bindable properties:
 * legacy trend point collections, line series, axes, scale limits, interaction flags, a selected
 * parameter and a busy indicator. For almost every property, the change callback writes the new
 * value back through the CLR setter, which then raises this class's own PropertyChanged event with
 * the property name, so listeners learn of updates whether they come from a binding or from code.
 * The pan, pinch and rollover flags also depend on the Config version resolved through Splat's
 * Locator. XAxisValues forwards a visible time range to XAxisValuesChanged subscribers.
 */
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels;
using MvvmHelpers;
using Splat;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velledex.DeltaVMobile.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DvSciChart : ContentView
    {
        /// <summary>
        /// This event has the same name as the event inherited from BindableObject, so it hides
        /// that event; subscribers reached through a DvSciChart reference get the notifications
        /// from RaisePropertyChanged.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills prop with the calling setter's name, so a call inside
        /// LinePoints1's setter raises "LinePoints1"; with no subscribers the null check skips the
        /// raise.
        /// </summary>
        public void RaisePropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Raised only by XAxisValues, with the min and max exactly as the caller passed them.
        /// </summary>
        public event XAxisValuesChangedHandler XAxisValuesChanged;
        public delegate void XAxisValuesChangedHandler(DateTime min, DateTime max);

        /// <summary>
        /// The change callback writes the new value back through the setter; it already equals the
        /// stored value, so SetValue changes nothing and the callback does not run again.
        /// </summary>
        public static readonly BindableProperty ChartBackgroundColorProperty = BindableProperty.Create(nameof(ChartBackgroundColor), typeof(Color), typeof(Color), Color.Default,
                                                                                                BindingMode.TwoWay, null, (bindable, oldval, newval) => (bindable as DvSciChart).ChartBackgroundColor = (Color)newval);

        public Color ChartBackgroundColor
        {
            get { return (Color)GetValue(ChartBackgroundColorProperty); }
            set { SetValue(ChartBackgroundColorProperty, value); }
        }


        #region Legacy Code

        /// <summary>
        /// The default collection is created once when the property is registered, so every chart
        /// that never assigns LinePoints1 shares that same default instance.
        /// </summary>
        public static readonly BindableProperty LinePoints1Property = BindableProperty.Create(nameof(LinePoints1), typeof(ObservableRangeCollection<TrendViewModel>), typeof(ObservableRangeCollection<TrendViewModel>), new ObservableRangeCollection<TrendViewModel>(), BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).LinePoints1 = (ObservableRangeCollection<TrendViewModel>)newVal);
        public ObservableRangeCollection<TrendViewModel> LinePoints1
        {
            get { return (ObservableRangeCollection<TrendViewModel>)GetValue(LinePoints1Property); }
            set
            {
                SetValue(LinePoints1Property, value);
                // This is raised after SetValue, so listeners that read LinePoints1 see the new
                // collection.
                RaisePropertyChanged();
            }
        }

        public static readonly BindableProperty LinePoints2Property = BindableProperty.Create(nameof(LinePoints2), typeof(ObservableRangeCollection<TrendViewModel>), typeof(ObservableRangeCollection<TrendViewModel>), new ObservableRangeCollection<TrendViewModel>(), BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).LinePoints2 = (ObservableRangeCollection<TrendViewModel>)newVal);
        public ObservableRangeCollection<TrendViewModel> LinePoints2
        {
            get { return (ObservableRangeCollection<TrendViewModel>)GetValue(LinePoints2Property); }
            set
            {
                SetValue(LinePoints2Property, value);
                RaisePropertyChanged();
            }
        }

        public static readonly BindableProperty LinePoints3Property = BindableProperty.Create(nameof(LinePoints3), typeof(ObservableRangeCollection<TrendViewModel>), typeof(ObservableRangeCollection<TrendViewModel>), new ObservableRangeCollection<TrendViewModel>(), BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).LinePoints3 = (ObservableRangeCollection<TrendViewModel>)newVal);
        public ObservableRangeCollection<TrendViewModel> LinePoints3
        {
            get { return (ObservableRangeCollection<TrendViewModel>)GetValue(LinePoints3Property); }
            set
            {
                SetValue(LinePoints3Property, value);
                RaisePropertyChanged();
            }
        }

        #endregion

        #region New API

        /// <summary>
        /// The getter returns _LineSeries, not GetValue, so a bound value only reaches the getter
        /// through this change callback.
        /// </summary>
        public static readonly BindableProperty LineSeriesProperty = BindableProperty.Create(nameof(LineSeries), typeof(ObservableCollection<DvSciChartLineSeries>), typeof(ObservableCollection<DvSciChartLineSeries>), new ObservableCollection<DvSciChartLineSeries>(), BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).LineSeries = (ObservableCollection<DvSciChartLineSeries>)newVal);
        ObservableCollection<DvSciChartLineSeries> _LineSeries = new ObservableCollection<DvSciChartLineSeries>();
        public ObservableCollection<DvSciChartLineSeries> LineSeries
        {
            get { return _LineSeries; }
            set
            {
                // This replaces only the field and leaves the bindable store as it was; listeners
                // are told through RaisePropertyChanged.
                _LineSeries = value;
                RaisePropertyChanged();
            }
        }

        public static readonly BindableProperty XAxisProperty = BindableProperty.Create(nameof(XAxis), typeof(ObservableCollection<DvSciChartXAxis>), typeof(ObservableCollection<DvSciChartXAxis>), new ObservableCollection<DvSciChartXAxis>(), BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).XAxis = (ObservableCollection<DvSciChartXAxis>)newVal);
        /// <summary>
        /// An auto-property that the XAxisProperty callback assigns; setting it directly from code
        /// raises no PropertyChanged.
        /// </summary>
        public ObservableCollection<DvSciChartXAxis> XAxis { get; set; } = new ObservableCollection<DvSciChartXAxis>();

        public static readonly BindableProperty YAxisProperty = BindableProperty.Create(nameof(YAxis), typeof(ObservableCollection<DvSciChartYAxis>), typeof(ObservableCollection<DvSciChartYAxis>), new ObservableCollection<DvSciChartYAxis>(), BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).YAxis = (ObservableCollection<DvSciChartYAxis>)newVal);
        public ObservableCollection<DvSciChartYAxis> YAxis { get; set; } = new ObservableCollection<DvSciChartYAxis>();

        public static readonly BindableProperty EnablePinchZoomProperty = BindableProperty.Create(nameof(EnablePinchZoom), typeof(bool), typeof(bool), false, BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).EnablePinchZoom = (bool)newVal);

        /// <summary>
        /// Resolves Config from the locator on every read; for example, Version 1 gives false and
        /// Version 2 or higher gives true.
        /// </summary>
        public bool IsRelease2 => Locator.Current.GetService<Config>().Version >= 2;

        public bool EnablePinchZoom
        {
            get { return (bool)GetValue(EnablePinchZoomProperty) && IsRelease2 && false; }
            set
            {
                SetValue(EnablePinchZoomProperty, value);
                RaisePropertyChanged();
            }
        }

        public static readonly BindableProperty EnablePanZoomProperty = BindableProperty.Create(nameof(EnablePanZoom), typeof(bool), typeof(bool), false, BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).EnablePanZoom = (bool)newVal);
        public bool EnablePanZoom
        {
            get { return (bool)GetValue(EnablePanZoomProperty) && IsRelease2 && false; }
            set
            {
                SetValue(EnablePanZoomProperty, value);
                RaisePropertyChanged();
            }
        }

        public static readonly BindableProperty EnableRolloverProperty = BindableProperty.Create(nameof(EnableRollover), typeof(bool), typeof(bool), false, BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).EnableRollover = (bool)newVal);
        public bool EnableRollover
        {
            // Returns true only when the stored flag is true and IsRelease2 holds; with Version 1,
            // setting true still reads false, while the stored value stays true.
            get { return (bool)GetValue(EnableRolloverProperty) && IsRelease2; }
            set
            {
                SetValue(EnableRolloverProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The nullable default of null lets an unset limit be told apart from an explicit 0.
        /// </summary>
        public static readonly BindableProperty YScaleMinimumProperty = BindableProperty.Create(nameof(YScaleMinimum), typeof(double?), typeof(double?), null, BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).YScaleMinimum = (double?)newVal);
        public double? YScaleMinimum
        {
            get { return (double?)GetValue(YScaleMinimumProperty); }
            set
            {
                SetValue(YScaleMinimumProperty, value);
                RaisePropertyChanged();
            }
        }

        public static readonly BindableProperty YScaleMaximumProperty = BindableProperty.Create(nameof(YScaleMaximum), typeof(double?), typeof(double?), null, BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).YScaleMaximum = (double?)newVal);
        public double? YScaleMaximum
        {
            get { return (double?)GetValue(YScaleMaximumProperty); }
            set
            {
                SetValue(YScaleMaximumProperty, value);
                RaisePropertyChanged();
            }
        }

        public static readonly BindableProperty VerticalAxisMajorStepProperty = BindableProperty.Create(nameof(VerticalAxisMajorStep), typeof(double?), typeof(double?), null, BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).VerticalAxisMajorStep = (double?)newVal);
        public double? VerticalAxisMajorStep
        {
            get { return (double?)GetValue(VerticalAxisMajorStepProperty); }
            set
            {
                SetValue(VerticalAxisMajorStepProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// DateTime? so that null, the default, marks an unset time limit, separate from any real
        /// date.
        /// </summary>
        public static readonly BindableProperty XScaleMinimumProperty = BindableProperty.Create(nameof(XScaleMinimum), typeof(DateTime?), typeof(DateTime?), null, BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).XScaleMinimum = (DateTime?)newVal);
        public DateTime? XScaleMinimum
        {
            get { return (DateTime?)GetValue(XScaleMinimumProperty); }
            set
            {
                SetValue(XScaleMinimumProperty, value);
                RaisePropertyChanged();
            }
        }

        public static readonly BindableProperty XScaleMaximumProperty = BindableProperty.Create(nameof(XScaleMaximum), typeof(DateTime?), typeof(DateTime?), null, BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).XScaleMaximum = (DateTime?)newVal);
        public DateTime? XScaleMaximum
        {
            get { return (DateTime?)GetValue(XScaleMaximumProperty); }
            set
            {
                SetValue(XScaleMaximumProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to null, which is distinct from parameter index 0.
        /// </summary>
        public static readonly BindableProperty SelectedParameterProperty = BindableProperty.Create(			nameof(SelectedParameter),
            typeof(int?),
			typeof(int?),
			null,
			BindingMode.TwoWay,
			null,
			(bindable, oldVal, newVal) => ((DvSciChart)bindable).SelectedParameter = (int?)newVal);

        public int? SelectedParameter
        {
            get { return (int?)GetValue(SelectedParameterProperty); }
            set
            {
                SetValue(SelectedParameterProperty, value);
                RaisePropertyChanged();
            }
        }

        public static readonly BindableProperty EnableBusyIndicatorProperty = BindableProperty.Create(nameof(EnableBusyIndicator), typeof(bool), typeof(bool), false, BindingMode.TwoWay, null, (bindable, oldVal, newVal) => ((DvSciChart)bindable).EnableBusyIndicator = (bool)newVal);
        public bool EnableBusyIndicator
        {
            get { return (bool)GetValue(EnableBusyIndicatorProperty); }
            set
            {
                SetValue(EnableBusyIndicatorProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// InitializeComponent loads the compiled XAML before any property is used.
        /// </summary>
        public DvSciChart()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Invoked with ?., so it does nothing when there are no subscribers; min and max are
        /// passed on with no ordering check.
        /// </summary>
        public void XAxisValues(DateTime min, DateTime max)
        {
            XAxisValuesChanged?.Invoke(min, max);
        }

        #endregion
    }
}
