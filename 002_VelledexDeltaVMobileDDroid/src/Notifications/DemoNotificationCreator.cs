/*
 * Posts a fixed sample alarm notification for demo mode. Its intent carries ALARM_ID 1 and a
 * DEMO_ALARM extra, which the click handling uses to open the alarm page while staying in demo
 * mode. SingleTop lets an activity already at the top receive the intent instead of starting a new
 * one.
 */
using Android.App;
using Android.Content;
using Velledex.DeltaVMobile.Infrastructure;

namespace Velledex.DeltaVMobile.D.Droid.Notifications
{
    public class DemoNotificationCreator : ICreateDemoNotification
    {
        public void CreateDemoNotification()
        {
            try
            {
                // Dummy values specifically for demo mode
                string alarmTitle = "DeltaV Mobile Alarm";
                string alarmDetail = "New CRITICAL - FIC350112 - HI_HI \rFuel Flow Critically High \rHigh High Alarm Value 121.34 Limit 121";

                // Add data to the intent
                Intent intent = new Intent(Application.Context, typeof(MainActivity));
                intent.PutExtra("ALARM_ID", "1");
                intent.PutExtra("DEMO_ALARM", "true");
                intent.AddFlags(ActivityFlags.SingleTop);

                AndroidPushNotificationHelper.ShowNotification(alarmTitle, alarmDetail, intent);
            }
            catch (System.Exception)
            {
                // ignored in demo mode
            }
        }
    }
}
