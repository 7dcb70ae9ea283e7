/*
 * Declares a notification with id, detail, title and username properties and asynchronous show and
 * clicked operations.
 */
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.Infrastructure.Notifications
{
    public interface IPushNotification
    {
        int Id { get; set; }

        string Detail { get; set; }

        string Title { get; set; }

        string Username { get; set; }

        Task ShowNotification();

        Task NotificationClicked();
    }
}
