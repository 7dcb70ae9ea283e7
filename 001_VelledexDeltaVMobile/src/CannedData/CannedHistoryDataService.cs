/*
 * Builds simulated 24-hour, minute-by-minute value histories from records in the demo Realm store,
 * all inside the constructor. Each parameter role and each annunciated alarm with Id up to 3 gets
 * a series between its chart minimum and maximum. The single suppressed alarm also gets a series.
 * Each of those alarms gets a second "forced high" series near its limit as well. Values come from
 * a smoothed random walk, so every new instance produces different data.
 */
using Velledex.DeltaVMobile.CannedData.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Velledex.DeltaVMobile.Utilities.Realm;
using Splat;

namespace Velledex.DeltaVMobile.CannedData
{
    public class CannedHistoryDataService
    {
        /// <summary>
        /// Inner lists follow the roles in ascending Id order, so index n is the nth role by Id.
        /// </summary>
        public List<List<CannedDataPoint>> ParameterRoleHistoryData { get; }
        public List<List<CannedDataPoint>> AnnAlarmHistoryData { get; }
        public List<CannedDataPoint> SupAlarmHistoryData { get; }
        public List<List<CannedDataPoint>> ForcedHighHistoryData { get; }

        private DemoDataRealmStore Store { get; }
        private Random Rand { get; }

        public CannedHistoryDataService()
        {
            Rand = new Random();
            Store = Locator.Current.GetService<DemoDataRealmStore>();
            ParameterRoleHistoryData = new List<List<CannedDataPoint>>();
            AnnAlarmHistoryData = new List<List<CannedDataPoint>>();
            SupAlarmHistoryData = new List<CannedDataPoint>();
            ForcedHighHistoryData = new List<List<CannedDataPoint>>();
            using (var realm = Store.BeginQuery())
            {
                var roles = realm.All<CannedParameterDetailRole>().OrderBy(x => x.Id).ToList();
                foreach (var role in roles)
                    ParameterRoleHistoryData.Add(RoleHistoryDataGenerator(role.MinChartValue, role.MaxChartValue));

                // Only alarms with Id 3 or lower get histories. AnnAlarmHistoryData and
                // ForcedHighHistoryData stay index-aligned with each other.
                var annAlarms = realm.All<CannedAnnunciatedAlarm>().Where(x => x.Id <= 3).OrderBy(x => x.Id).ToList();
                foreach (var alarm in annAlarms)
                {
                    AnnAlarmHistoryData.Add(RoleHistoryDataGenerator(alarm.MinChartValue, alarm.MaxChartValue));

                    // The band runs from 94% of the midpoint of limit and scale maximum up to that
                    // midpoint. For example, limit 80 and max 100 give avg 90 and min 84.6.
                    var lim = Convert.ToDouble(alarm.Limit);
                    var max = Convert.ToDouble(alarm.MaxScaleValue);
                    var avg = (lim + max) / 2;
                    var min = avg * .94;

                    ForcedHighHistoryData.Add(RoleHistoryDataGenerator(min, avg));
                }

                // Single throws unless exactly one suppressed alarm is stored.
                var supAlarm = realm.All<CannedSuppressedAlarm>().Single();
                SupAlarmHistoryData.AddRange(RoleHistoryDataGenerator(supAlarm.MinChartValue, supAlarm.MaxChartValue));
            }

        }

        /// <summary>
        /// Uniform in [min, max) because NextDouble never returns 1.
        /// </summary>
        private double RandomDouble(double min, double max) => min + Rand.NextDouble() * (max - min);

        private double ReasonableRandomDouble(double min, double max, double lastValue)
        {
            // There is a 25% chance of repeating the last value and a 50% chance of averaging it
            // with a fresh random value. The remaining 25% returns the fresh value, which smooths
            // the series.
            var condition = Rand.Next(0, 100);
            var value = RandomDouble(min, max);
            if (condition < 25) return lastValue;
            if (condition < 75) return (lastValue + value) / 2;
            return value;
        }

        private List<CannedDataPoint> RoleHistoryDataGenerator(double min, double max)
        {
            var roleData = new List<CannedDataPoint>();

            int hour = 0;
            int minute = 0;

            // Starting at min means the first point is either min or between min and a random
            // value.
            var lastValue = min;

            // 1440 minutes make one day, so timestamps run from "0:00:00" to "23:59:00". The hour
            // is not zero-padded.
            for (var i = 0; i < 1440; i++)
            {
                lastValue = ReasonableRandomDouble(min, max, lastValue);

                string minLabel;
                // Pads the minute to two digits, so minute 5 becomes "05".
                if (minute < 10)
                    minLabel = "0" + minute;
                else
                    minLabel = minute.ToString();

                roleData.Add(new CannedDataPoint
                {
                    Quality = "Normal",
                    Value = lastValue,
                    Timestamp = $"{hour}:{minLabel}:00"
                });


                if (minute < 59)
                {
                    minute++;
                }
                else
                {
                    minute = 0;
                    hour++;
                }
            }

            return roleData;
        }
    }
}
