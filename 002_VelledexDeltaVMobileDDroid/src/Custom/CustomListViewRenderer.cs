/*
 * Adjusts the list view's touch interception while a refresh command is bound. It records where
 * each gesture starts, and each later event compares the current Y with that start. The first time
 * the finger rises above its start point, the view dispatches a synthetic Cancel followed by a
 * Down to itself. This restarts the gesture at the current point.
 */
using Android.Content;
using Android.Views;
using Velledex.DeltaVMobile.D.Droid.Custom;
using Velledex.DeltaVMobile.Custom;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomListView), typeof(CustomListViewRenderer))]

namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class CustomListViewRenderer : Xamarin.Forms.Platform.Android.ListViewRenderer
    {
        private float? _startX;
        private float? _startY;
        /// <summary>
        /// Starts at the default value 0, which matches neither member, so the first upward move in
        /// this renderer's life also triggers the reset.
        /// </summary>
        private Direction _direction;

        public CustomListViewRenderer(Context context) : base(context)
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (ev.ActionMasked == MotionEventActions.Down)
            {
                _startX = ev.GetX();
                _startY = ev.GetY();
            }
            else if (ev.ActionMasked == MotionEventActions.Up || ev.ActionMasked == MotionEventActions.Cancel)
            {
                _startX = null;
                _startY = null;
            }
            else
            {
                CheckRefresh(ev);
            }

            return base.OnInterceptTouchEvent(ev);
        }

        private void CheckRefresh(MotionEvent ev)
        {
            if (this.Element.RefreshCommand is null)
                return;

            // For example, a start of 300 and a current Y of 280 give −20, which takes the else
            // branch. With no recorded Down the result is null, and the >= test is false, so that
            // case also lands in the else branch.
            float? movement = ev.GetY() - _startY;

            if (movement >= 0)
            {
                _direction = Direction.Up;
            }
            else
            {
                if (_direction != Direction.Down)
                {
                    // Each synthetic event is recycled straight after dispatch because nothing
                    // keeps a reference to it.
                    var cancel = MotionEvent.Obtain(ev.DownTime, ev.EventTime, MotionEventActions.Cancel, ev.GetX(),
                            ev.GetY(), ev.MetaState);
                    DispatchTouchEvent(cancel);
                    cancel.Recycle();
                    var down = MotionEvent.Obtain(ev.DownTime, ev.EventTime, MotionEventActions.Down, ev.GetX(), ev.GetY(),
                            ev.MetaState);
                    DispatchTouchEvent(down);
                    down.Recycle();
                }

                _direction = Direction.Down;
            }
        }

        private enum Direction
        {
            Up = 1,
            Down = -1
        }
    }
}
