/*
 * Holds a chart surface and modifier subclasses that adjust touch handling and label output. The
 * surface keeps a scrolling parent from taking its gestures, and the label provider returns no
 * cursor label at NaN. The pan and pinch modifiers raise events once a gesture ends. The rollover
 * modifier keeps its tooltip either for one gesture or held until it is turned off. The events and
 * public methods on these modifiers are the hooks other code uses to react to chart gestures and
 * switch tooltips.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Framework;
using SciChart.Drawing.VisualXcceleratorEx;
using SciChart.Charting.Model.DataSeries;
using Android.Util;
using SciChart.Core.Model.Data;
using Android.Views.Animations;
using Java.Interop;
using SciChart.Charting.Common;
using SciChart.Core.Utility.Mouse;
using SciChart.Core.Utility.Color;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.Annotations;
using Android.Graphics;
using SciChart.Charting.Modifiers;
using SciChart.Charting.Visuals.PointMarkers;
using static SciChart.Charting.Visuals.Axes.AutoRange;
using Color = SciChart.Core.Utility.Color.ColorUtil;
using Android.Graphics.Drawables;
using SciChart.Core.Utility.Touch;
using SciChart.Charting.Model.ChartData;
using Android.Widget;
using Splat;
using Android.Animation;
using Velledex.DeltaVMobile.D.Droid.Custom;
using Velledex.DeltaVMobile.Infrastructure;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Numerics.LabelProviders;

namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class DroidSciChart : SciChartSurface, View.IOnTouchListener
    {
        public DroidSciChart(Context context) : base(context)
        {
            // Registering itself as touch listener routes every touch through OnTouch before the
            // view's own handling.
            this.SetOnTouchListener(this);
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // On Down, the parent is asked to stop intercepting, so a scrolling container cannot
            // take over a drag across the chart; Up hands interception back.
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    v.Parent.RequestDisallowInterceptTouchEvent(true);
                    break;
                case MotionEventActions.Up:
                    v.Parent.RequestDisallowInterceptTouchEvent(false);
                    break;
            }

            // The event is passed to the view by hand and true is returned, so the listener
            // consumes the event and the chart still processes it.
            v.OnTouchEvent(e);
            return true;
        } 
    }

    public class DvSciChartCustomNumericLabelProvider : NumericLabelProvider
    {
        public override Java.Lang.ICharSequence FormatCursorLabelFormatted(Java.Lang.IComparable dataValue)
        {
            double doubleValue = ConvertToDouble(dataValue);

            // A NaN value produces no cursor label text; any other value is formatted by the base
            // provider.
            if (double.IsNaN(doubleValue))
            {
                return null;
            }
            else
            {
                return base.FormatCursorLabelFormatted(dataValue);
            }
        }

        public override Java.Lang.ICharSequence FormatLabelFormatted(Java.Lang.IComparable dataValue)
        {
            return base.FormatLabelFormatted(dataValue);
        }

        /// <summary>
        /// Falls back to 0 when conversion throws, so such a value is formatted normally rather
        /// than suppressed.
        /// </summary>
        private double ConvertToDouble(Java.Lang.IComparable numValue)
        {
            try
            {
                return SciChart.Core.Utility.ComparableUtil.ToDouble(numValue);
            }
            catch
            {
                return 0;
            }
        }
    }

    public class DvSciChartCustomPanModifier : ZoomPanModifier
    {
        private bool _IsPanning;

        /// <summary>
        /// On a finger lift, raises PanPerformed once if _IsPanning is set, then clears the flag.
        /// </summary>
        public override void OnTouch(ModifierTouchEventArgs args)
        {
            base.OnTouch(args);

            if(args.E.Action == MotionEventActions.Up)
            {
                if(_IsPanning)
                {
                    _IsPanning = false;

                    PanPerformed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns false without calling the base, so the base class's scroll handling is skipped.
        /// </summary>
        public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return false;
        }

        public override bool OnSingleTapUp(MotionEvent e)
        {
            return base.OnSingleTapUp(e);
        }

        public event EventHandler PanPerformed;

        public event EventHandler LongPressed;

        /// <summary>
        /// Raises LongPressed before disabling the modifier; it stays disabled until TurnPanEnabled
        /// is called.
        /// </summary>
        public override void OnLongPress(MotionEvent e)
        {
            LongPressed?.Invoke(this, EventArgs.Empty);

            SetIsEnabled(false);

            base.OnLongPress(e);
        }

        public void TurnPanEnabled()
        {
            SetIsEnabled(true);
        }
    }

    public class DvSciChartCustomPinchModifier : PinchZoomModifier
    {
        private bool _IsZooming;

        /// <summary>
        /// Tells whether a pinch has zoomed since the last finger lift.
        /// </summary>
        public bool IsZooming
        {
            get => _IsZooming;
        }

        public override void OnTouch(ModifierTouchEventArgs args)
        {
            base.OnTouch(args);

            if (args.E.Action == MotionEventActions.Up)
            {
                if (_IsZooming)
                {
                    _IsZooming = false;

                    ZoomPerformed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Marks a zoom in progress. OnTouch turns the flag into a single ZoomPerformed on finger
        /// lift, so a whole pinch reports once rather than at every step.
        /// </summary>
        protected override void PerformZoom(PointF point, double xValue, double yValue)
        {
            base.PerformZoom(point, xValue, yValue);
            _IsZooming = true;
        }

        public event EventHandler ZoomPerformed;
    }

    public class DvSciChartCustomRolloverModifier: RolloverModifier
    {
        /// <summary>
        /// Screen position of the last finger down; OnTouchMove uses it to tell a drag from a
        /// finger held in place.
        /// </summary>
        private double _RawX;
        private double _RawY;
        /// <summary>
        /// When set, a finger lift leaves the tooltip showing; each touch down clears it.
        /// </summary>
        private bool _KeepRollover;
        /// <summary>
        /// Set by TurnOnTooltip and cleared on touch down, so move events for the rest of the
        /// current gesture keep the tooltip.
        /// </summary>
        private bool _TurnedOn;
        private bool _RolloverActive;

        public bool RolloverActive
        {
            get => _RolloverActive;

            set => _RolloverActive = value;
        }

        public event EventHandler TooltipOn;

        public event EventHandler TooltipOff;

        /// <summary>
        /// Shows the tooltip with axis labels, interpolation and a vertical line, and marks it to
        /// survive the current finger lift.
        /// </summary>
        public void TurnOnTooltip()
        {
            RolloverActive = true;
            _KeepRollover = true;
            _TurnedOn = true;

            ShowTooltip = true;
            ShowAxisLabels = true;
            UseInterpolation = true;
            DrawVerticalLine = true;

            TooltipOn?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Hides every rollover visual but leaves _KeepRollover and _TurnedOn as they are.
        /// </summary>
        public void TurnOffTooltip()
        {
            RolloverActive = false;
            ShowTooltip = false;
            ShowAxisLabels = false;
            UseInterpolation = false;
            DrawVerticalLine = false;

            TooltipOff?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Records the start point and resets both hold flags, returning false without calling the
        /// base.
        /// </summary>
        protected override bool OnTouchDown(ModifierTouchEventArgs args)
        {
            _RawX = args.E.RawX;
            _RawY = args.E.RawY;

            _KeepRollover = false;

            _TurnedOn = false;

            return false;
        }

        /// <summary>
        /// A held tooltip stays up and the lift is not passed to the base; otherwise the tooltip is
        /// turned off and the base handles the lift.
        /// </summary>
        protected override bool OnTouchUp(ModifierTouchEventArgs args)
        {
            if (!_KeepRollover)
            {
                TurnOffTooltip();

                return base.OnTouchUp(args);
            }

            return false;
        }

        protected override bool OnTouchMove(ModifierTouchEventArgs args)
        {
            // The tooltip is kept if it was just turned on, or if it is active and the finger has
            // moved more than about 5% on either axis. For example, a down at X 400 and a move to
            // X 440 gives 400 < 418, so it holds.
            if(_TurnedOn || (RolloverActive
                &&  (_RawX < args.E.RawX * 0.95 || _RawX > args.E.RawX * 1.05
                || _RawY < args.E.RawY * 0.95 || _RawY > args.E.RawY * 1.05)))
            {
                _KeepRollover = true;
            }
            else if (!RolloverActive && ShowTooltip)
            {
                // An inactive rollover that still shows a tooltip is hidden here.
                TurnOffTooltip();
            }

            try
            {
                var result = base.OnTouchMove(args);
                // Restores ShowTooltip if it was switched off, for example by an earlier
                // exception, while the rollover is still active.
                if (!ShowTooltip && RolloverActive)
                    ShowTooltip = true;
                return result;
            }
            catch (Exception e)
            {
                // An error from the base move handling hides the tooltip and reports the event as
                // handled instead of letting it propagate.
                ShowTooltip = false;

                return true;
            }
        }
    }
}
