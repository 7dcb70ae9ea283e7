// Stand-in for SciChart's Android chart library (SciChart.Android bindings): the chart surface, its axes,
// line series, point markers, pen and brush styles and chart modifiers, for a plain process with no device.
// It draws nothing. The surface holds what the app's renderer gives it (X and Y axes, renderable series with
// their data, modifiers, styles) so a test can read it back. A touch dispatched to the surface goes to its
// enabled modifiers, which sort it into down, move and up.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.Content;
using Android.Graphics;
using Android.Views;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Modifiers;
using SciChart.Charting.Numerics.LabelProviders;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Core.Framework;
using SciChart.Core.Utility.Touch;
using SciChart.Data.Model;
using SciChart.Drawing.Canvas;
using SciChart.Drawing.Common;

namespace SciChart.Charting.Visuals
{
    public class SciChartSurface : ViewGroup
    {
        private RenderSurface _renderSurface;
        private int _suspendCount;

        public SciChartSurface(Context context) : base(context)
        {
        }

        /// <summary>The licence key set last.</summary>
        public static string RuntimeLicenseKey { get; private set; }

        /// <summary>
        /// This stub only stores the key and never checks it or throws, unlike SciChart's call,
        /// which checks the licence and can throw on a bad key.
        /// </summary>
        public static void SetRuntimeLicenseKey(string key)
        {
            RuntimeLicenseKey = key;
        }

        /// <summary>The view the chart would draw on; it is the surface's child view.</summary>
        public RenderSurface RenderSurface
        {
            get => _renderSurface;
            set
            {
                if (_renderSurface != null)
                {
                    RemoveView(_renderSurface);
                }
                _renderSurface = value;
                if (value != null)
                {
                    AddView(value);
                }
            }
        }

        public PenStyle RenderableSeriesAreaBorderStyle { get; set; }

        public AxisCollection XAxes { get; } = new AxisCollection();

        public AxisCollection YAxes { get; } = new AxisCollection();

        public RenderableSeries.RenderableSeriesCollection RenderableSeries { get; } = new RenderableSeries.RenderableSeriesCollection();

        public ChartModifierCollection ChartModifiers { get; } = new ChartModifierCollection();

        /// <summary>True while an update suspender is not yet disposed.</summary>
        public bool IsSuspended => _suspendCount > 0;

        /// <summary>
        /// This stub only counts nesting, and disposing the suspender triggers nothing, unlike
        /// SciChart, which redraws the chart once updates resume.
        /// </summary>
        public IUpdateSuspender SuspendUpdates()
        {
            _suspendCount++;
            return new UpdateSuspender(this);
        }

        /// <summary>Sets every X axis' visible range to the X range of all series' data (if there is data).</summary>
        public void ZoomExtentsX()
        {
            IRange extents = null;
            foreach (var series in RenderableSeries)
            {
                var range = series.DataSeries?.XRange;
                if (range == null)
                {
                    continue;
                }
                extents = extents == null ? range : Union(extents, range);
            }

            if (extents == null)
            {
                return;
            }
            foreach (var axis in XAxes)
            {
                axis.VisibleRange = extents;
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            var args = new ModifierTouchEventArgs(e);
            foreach (var modifier in ChartModifiers)
            {
                if (modifier.IsEnabled)
                {
                    modifier.OnTouch(args);
                }
            }
            return true;
        }

        private static IRange Union(IRange a, IRange b)
        {
            var min = Math.Min(a.MinAsDouble, b.MinAsDouble);
            var max = Math.Max(a.MaxAsDouble, b.MaxAsDouble);
            if (a is DateRange)
            {
                return new DateRange(DateTimeOffset.FromUnixTimeMilliseconds((long)min).UtcDateTime,
                    DateTimeOffset.FromUnixTimeMilliseconds((long)max).UtcDateTime);
            }
            return new DoubleRange(min, max);
        }

        private sealed class UpdateSuspender : IUpdateSuspender
        {
            private SciChartSurface _surface;

            public UpdateSuspender(SciChartSurface surface)
            {
                _surface = surface;
            }

            public void Dispose()
            {
                if (_surface != null)
                {
                    _surface._suspendCount--;
                    _surface = null;
                }
            }
        }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public interface IAxis
    {
        IRange VisibleRange { get; set; }

        AutoRange AutoRange { get; set; }
    }

    public enum AutoRange
    {
        Once = 0,
        Always,
        Never
    }

    public enum AxisAlignment
    {
        Auto = 0,
        Left
    }

    public enum ScientificNotation
    {
        None = 0,
        E
    }

    public class AxisCollection : Collection<IAxis>
    {
        public void AddAll(IEnumerable<IAxis> axes)
        {
            foreach (var axis in axes)
            {
                Add(axis);
            }
        }
    }

    /// <summary>An axis keeps its settings; setting its visible range or tick provider updates the ticks.</summary>
    public abstract class AxisBase : View, IAxis
    {
        private IRange _visibleRange;
        private TickProvider _tickProvider;
        private LabelProviderBase _labelProvider;

        protected AxisBase(Context context) : base(context)
        {
        }

        public bool DrawMinorTicks { get; set; }

        public bool DrawMajorTicks { get; set; }

        public bool DrawMajorBands { get; set; }

        public bool DrawMinorGridLines { get; set; }

        public bool DrawMajorGridLines { get; set; }

        public bool DrawLabels { get; set; }

        public bool AutoTicks { get; set; } = true;

        public AutoRange AutoRange { get; set; }

        public AxisAlignment AxisAlignment { get; set; }

        public string TextFormatting { get; set; }

        public string CursorTextFormatting { get; set; }

        public PenStyle MajorGridLineStyle { get; set; }

        public IRange VisibleRange
        {
            get => _visibleRange;
            set
            {
                _visibleRange = value;
                _tickProvider?.Update();
            }
        }

        public TickProvider TickProvider
        {
            get => _tickProvider;
            set
            {
                _tickProvider = value;
                if (value != null)
                {
                    value.Axis = this;
                    value.Update();
                }
            }
        }

        public LabelProviderBase LabelProvider
        {
            get => _labelProvider;
            set
            {
                _labelProvider = value;
                if (value != null)
                {
                    value.Axis = this;
                }
            }
        }
    }

    public class DateAxis : AxisBase
    {
        public DateAxis(Context context) : base(context)
        {
        }
    }

    public class NumericAxis : AxisBase
    {
        public NumericAxis(Context context) : base(context)
        {
        }

        public ScientificNotation ScientificNotation { get; set; }
    }

    public class CategoryDateAxis : AxisBase
    {
        public CategoryDateAxis(Context context) : base(context)
        {
        }
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }
    }

    public class RenderableSeriesCollection : Collection<IRenderableSeries>
    {
    }

    public class FastLineRenderableSeries : Java.Lang.Object, IRenderableSeries
    {
        public IDataSeries DataSeries { get; set; }

        public PenStyle StrokeStyle { get; set; }

        public IPointMarker PointMarker { get; set; }
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    public interface IPointMarker
    {
    }

    public class EllipsePointMarker : Java.Lang.Object, IPointMarker
    {
        public int Width { get; private set; }

        public int Height { get; private set; }

        public PenStyle StrokeStyle { get; set; }

        public BrushStyle FillStyle { get; set; }

        public void SetSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}

namespace SciChart.Drawing.Common
{
    public abstract class PenStyle : Java.Lang.Object
    {
        /// <summary>ARGB.</summary>
        public int Color { get; protected set; }

        public float Thickness { get; protected set; }

        public bool AntiAliasing { get; protected set; }
    }

    public class SolidPenStyle : PenStyle
    {
        public SolidPenStyle(int color, float thickness) : this(color, true, thickness)
        {
        }

        public SolidPenStyle(int color, bool antiAliasing, float thickness)
        {
            Color = color;
            AntiAliasing = antiAliasing;
            Thickness = thickness;
        }
    }

    public abstract class BrushStyle : Java.Lang.Object
    {
        /// <summary>ARGB.</summary>
        public int Color { get; protected set; }
    }

    public class SolidBrushStyle : BrushStyle
    {
        public SolidBrushStyle(int color)
        {
            Color = color;
        }
    }
}

namespace SciChart.Drawing.Canvas
{
    public class RenderSurface : View
    {
        public RenderSurface(Context context) : base(context)
        {
        }
    }
}

namespace SciChart.Charting.Modifiers
{
    public interface IChartModifier
    {
        bool IsEnabled { get; }

        void OnTouch(ModifierTouchEventArgs args);
    }

    public class ChartModifierCollection : Collection<IChartModifier>
    {
    }

    public abstract class ChartModifierBase : Java.Lang.Object, IChartModifier
    {
        public bool IsEnabled { get; private set; } = true;

        public bool ReceiveHandledEvents { get; private set; }

        public void SetIsEnabled(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public void SetReceiveHandledEvents(bool receiveHandledEvents)
        {
            ReceiveHandledEvents = receiveHandledEvents;
        }

        public virtual void OnTouch(ModifierTouchEventArgs args)
        {
            switch (args.E.ActionMasked)
            {
                case MotionEventActions.Down:
                    OnTouchDown(args);
                    break;
                case MotionEventActions.Move:
                    OnTouchMove(args);
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    OnTouchUp(args);
                    break;
            }
        }

        protected virtual bool OnTouchDown(ModifierTouchEventArgs args)
        {
            return false;
        }

        protected virtual bool OnTouchMove(ModifierTouchEventArgs args)
        {
            return false;
        }

        protected virtual bool OnTouchUp(ModifierTouchEventArgs args)
        {
            return false;
        }
    }

    /// <summary>Passes each touch to its enabled child modifiers, in order.</summary>
    public class ModifierGroup : ChartModifierBase
    {
        private readonly IChartModifier[] _childModifiers;

        public ModifierGroup(params IChartModifier[] childModifiers)
        {
            _childModifiers = (IChartModifier[])childModifiers.Clone();
        }

        public IReadOnlyList<IChartModifier> ChildModifiers => _childModifiers;

        public override void OnTouch(ModifierTouchEventArgs args)
        {
            foreach (var modifier in _childModifiers)
            {
                if (modifier.IsEnabled)
                {
                    modifier.OnTouch(args);
                }
            }
        }
    }

    /// <summary>Pans the chart when scrolled; the stand-in moves nothing.</summary>
    public class ZoomPanModifier : ChartModifierBase
    {
        public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return true;
        }

        public virtual bool OnSingleTapUp(MotionEvent e)
        {
            return false;
        }

        public virtual void OnLongPress(MotionEvent e)
        {
        }
    }

    /// <summary>Zooms the chart when pinched; the stand-in zooms nothing.</summary>
    public class PinchZoomModifier : ChartModifierBase
    {
        protected virtual void PerformZoom(PointF point, double xValue, double yValue)
        {
        }
    }

    /// <summary>Keeps its tooltip settings; the stand-in shows no tooltip.</summary>
    public class RolloverModifier : ChartModifierBase
    {
        public bool ShowTooltip { get; set; }

        public bool ShowAxisLabels { get; set; }

        public bool UseInterpolation { get; set; }

        public bool DrawVerticalLine { get; set; }
    }
}
