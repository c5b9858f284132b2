/*
 * Contract for push notifications: get the device token, register, subscribe to a topic,
 * unregister from service and server, and check permission.
 */
using System.Threading.Tasks;

namespace Core.FE.Managers.Abstractions.Interfaces
{
    public interface IPushNotificationManager
    {
        string Token { get; }

        Task<string> GetTokenAsync();

        Task RegisterForPush();

        Task SubscribeAsync(string topic);

        Task UnregisterForPush(bool unregisterFromService = true, bool unregisterFromServer = true);

        Task<bool> CheckNotificationPermission();
    }
}
