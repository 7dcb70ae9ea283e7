// Stand-in for the plant behind the app's process-data server: the definitions of its watch lists,
// parameters (watch list items) and their roles, alarm lists, alarms and custom notifications, read
// from plant.json. Role values are a deterministic function of time (offset plus a sine), so the
// current value and any history are computed, never stored.
namespace ApiServer
{
    public class Plant
    {
        public List<WatchListDefinition> WatchLists { get; set; } = new List<WatchListDefinition>();
        public List<WatchItemDefinition> WatchItems { get; set; } = new List<WatchItemDefinition>();
        public List<AlarmListDefinition> AlarmLists { get; set; } = new List<AlarmListDefinition>();
        public List<AlarmDefinition> Alarms { get; set; } = new List<AlarmDefinition>();
        public List<CustomNotificationDefinition> CustomNotifications { get; set; } = new List<CustomNotificationDefinition>();

        public WatchItemDefinition FindWatchItem(int id)
        {
            return WatchItems.FirstOrDefault(x => x.Id == id);
        }

        public AlarmDefinition FindAlarm(int id)
        {
            return Alarms.FirstOrDefault(x => x.Id == id);
        }

        public CustomNotificationDefinition FindNotification(int id)
        {
            return CustomNotifications.FirstOrDefault(x => x.Id == id);
        }

        public List<AlarmDefinition> AlarmsOfList(AlarmListDefinition list)
        {
            return list.AlarmIds.Select(FindAlarm).Where(x => x != null).ToList();
        }

        public List<WatchItemDefinition> ItemsOfList(WatchListDefinition list)
        {
            return list.ItemIds.Select(FindWatchItem).Where(x => x != null).ToList();
        }

        public List<AlarmDefinition> AlarmsOfItem(WatchItemDefinition item)
        {
            return Alarms.Where(x => x.WatchItemId == item.Id).ToList();
        }

        public List<CustomNotificationDefinition> NotificationsOfItem(WatchItemDefinition item)
        {
            return CustomNotifications.Where(x => x.WatchItemId == item.Id).ToList();
        }
    }

    public class WatchListDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<int> ItemIds { get; set; } = new List<int>();
    }

    public class WatchItemDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string TagName { get; set; }
        public string Description { get; set; }
        public string InfoSource { get; set; }
        public string Hierarchy { get; set; }
        public string Mode { get; set; }
        public string TargetMode { get; set; }
        public int DecimalPoint { get; set; } = 1;

        /// <summary>
        /// "Good" or "Bad" (the app shows the abnormal sign for Bad).
        /// </summary>
        public string Status { get; set; } = "Good";
        public List<string> Conditions { get; set; } = new List<string>();

        /// <summary>
        /// One to three roles; the first is the primary one (its units and scale are the item's).
        /// </summary>
        public List<RoleDefinition> Roles { get; set; } = new List<RoleDefinition>();

        public RoleDefinition PrimaryRole => Roles[0];
    }

    public class RoleDefinition
    {
        public string Role { get; set; }
        public string Units { get; set; }
        public double LoScale { get; set; }
        public double HiScale { get; set; }
        public double Offset { get; set; }
        public double Amplitude { get; set; }
        public double PeriodMinutes { get; set; } = 60;

        /// <summary>
        /// Fraction of a period added to the phase, 0..1.
        /// </summary>
        public double Phase { get; set; }

        public double ValueAt(DateTime utc)
        {
            var seconds = (utc - DateTime.UnixEpoch).TotalSeconds;
            var angle = 2 * Math.PI * (seconds / (PeriodMinutes * 60) + Phase);
            return Math.Round(Offset + Amplitude * Math.Sin(angle), 3);
        }

        /// <summary>
        /// Points on a grid of multiples of step (counted from the Unix epoch) with from &lt; t &lt;= to
        /// when fromExclusive, else from &lt;= t &lt;= to.
        /// </summary>
        public List<(DateTime Time, double Value)> History(DateTime from, DateTime to, TimeSpan step, bool fromExclusive = false)
        {
            var points = new List<(DateTime, double)>();
            if (step <= TimeSpan.Zero || to < from)
            {
                return points;
            }

            var ticks = step.Ticks;
            var firstTicks = ((from - DateTime.UnixEpoch).Ticks + ticks - 1) / ticks * ticks;
            var time = DateTime.SpecifyKind(DateTime.UnixEpoch.AddTicks(firstTicks), DateTimeKind.Utc);
            if (fromExclusive && time <= from)
            {
                time = time.Add(step);
            }

            for (; time <= to; time = time.Add(step))
            {
                points.Add((time, ValueAt(time)));
            }

            return points;
        }
    }

    public class AlarmListDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<int> AlarmIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// An annunciated or (Suppressed = true) suppressed alarm. Ids are unique over both kinds,
    /// because the app reads both through api/alarmlistitems/{id}.
    /// </summary>
    public class AlarmDefinition
    {
        public int Id { get; set; }
        public bool Suppressed { get; set; }
        public int WatchItemId { get; set; }
        public string ModuleDescription { get; set; }
        public string ModuleTagName { get; set; }
        public string PrimaryAlarm { get; set; }
        public string AlarmDescription { get; set; }
        public string FuncClassification { get; set; }
        public string Priority { get; set; }
        public int PriorityInt { get; set; }
        public string State { get; set; }
        public string Icon { get; set; }
        public string Color { get; set; }
        public string Overlay { get; set; }
        public string AlarmName { get; set; }
        public string AlarmAttribute { get; set; }
        public double? LimitValue { get; set; }

        /// <summary>
        /// Minutes before the server started at which the alarm annunciated (or was suppressed).
        /// </summary>
        public double MinutesAgo { get; set; }
        public string TimeToRespond { get; set; }
        public string TimeToRespondText { get; set; }
        public string ConsequenceOfInaction { get; set; }
        public string RecommendedAction { get; set; }
        public string ProbableCause { get; set; }
        public string DesignInformation { get; set; }
        public bool IsShelved { get; set; }
        public bool IsOutOfService { get; set; }
        public string SuppressionReason { get; set; }

        /// <summary>
        /// The whole shelve time as a TimeSpan string ("2:00:00"); the app subtracts the time since
        /// suppression.
        /// </summary>
        public string TimeToUnshelved { get; set; }
        public string ClaimedBy { get; set; }
        public double ClaimedMinutesAgo { get; set; }

        public bool IsActive => (State ?? "").ToUpperInvariant().StartsWith("ACT");
    }

    public class CustomNotificationDefinition
    {
        public int Id { get; set; }
        public int WatchItemId { get; set; }
        public string Title { get; set; }
        public string FriendlyExpression { get; set; }
        public string NotificationMessage { get; set; }
        public double MinutesAgo { get; set; }
        public string ClaimedBy { get; set; }
        public double ClaimedMinutesAgo { get; set; }
    }
}
