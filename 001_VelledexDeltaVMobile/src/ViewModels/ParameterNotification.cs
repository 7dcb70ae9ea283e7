/*
 * Holds one parameter notification for display. Its id, detail id, title, time and texts are plain
 * fields, and elapsed time is computed on each read. Two image-name properties raise change
 * notifications so a bound view updates when they change. Only OverlayPath and NotificationFlag
 * notify; the other setters store values silently, so those values should be in place before the
 * item is shown.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;

namespace Velledex.DeltaVMobile.ViewModels
{
    public class ParameterNotification : ReactiveObject
    {
        public int Id { get; set; }

        public int DetailId { get; set; }

        public string Title { get; set; }

        public DateTime NotificationTime { get; set; }

        public string FriendlyExpression { get; set; }

        public string NotificationMessage { get; set; }

        /// <summary>
        /// Built on each read as the UTC clock minus NotificationTime, so it is current only as of
        /// that read. Each nonzero unit is added in order, and "ago" is appended only if at least
        /// one was added. For 1 day 2 hours 5 minutes it gives "1 days 2h 5m ago". Under one
        /// minute, or for a time in the future, every unit is zero or negative and the result is an
        /// empty string.
        /// </summary>
        public string MinutesAgo
        {
            get
            {
                var result = "";

                // If anything in the calculation throws, the empty catch swallows it and the
                // property returns the empty string.
                try
                {
                    var timeSinceNotificationList = new List<string>();
                    var timeSinceNotification = new TimeSpan(DateTime.UtcNow.Ticks - NotificationTime.Ticks);
                    if (timeSinceNotification.Days > 0)
                    {
                        timeSinceNotificationList.Add(timeSinceNotification.Days + " days");
                    }
                    if (timeSinceNotification.Hours > 0)
                    {
                        timeSinceNotificationList.Add(timeSinceNotification.Hours + "h");
                    }
                    if (timeSinceNotification.Minutes > 0)
                    {
                        timeSinceNotificationList.Add(timeSinceNotification.Minutes + "m");
                    }
                    if (timeSinceNotificationList.Count > 0)
                    {
                        timeSinceNotificationList.Add("ago");
                    }
                    result = string.Join(" ", timeSinceNotificationList.ToArray());
                }
                catch
                {
                }

                return result;
            }
        }

        /// <summary>
        /// Plain backing field: unlike the two properties below, setting Overlay raises no change
        /// notification.
        /// </summary>
        private string _overlay = string.Empty;
        public string Overlay
        {
            get => _overlay;
            set => _overlay = value;
        }

        private string _overlayPath = string.Empty;
        public string OverlayPath
        {
            get => _overlayPath;
            set
            {
              this.RaiseAndSetIfChanged(ref _overlayPath, value);
            }
        }

        private string _notificationFlag = string.Empty;
        public string NotificationFlag {
            get => _notificationFlag;
            set
            {
                this.RaiseAndSetIfChanged(ref _notificationFlag, value);
            }
        }

        public string ListTitle { get; set; }
    }
}
