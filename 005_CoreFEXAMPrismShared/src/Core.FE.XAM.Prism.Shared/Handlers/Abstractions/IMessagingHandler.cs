using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.FE.XAM.Prism.Shared.Handlers.Abstractions
{
    /// <summary>
    /// Handles the push notifications that the platform hands over: received, tapped (opened) and deleted.
    /// </summary>
    public interface IMessagingHandler
    {
        Task HandleReceivedNotification(IDictionary<string, object> pushData);

        Task HandleTappedNotification(IDictionary<string, object> pushData);

        Task HandleDeletedNotification(IDictionary<string, object> pushData);
    }
}
