/*
 * Prism event-aggregator event whose payload is an INavigationError, published for failed
 * navigations.
 */
using Core.FE.XAM.Prism.Events.Models;

using Prism.Events;

namespace Core.FE.XAM.Prism.Events;
public sealed class NavigationErrorEvent : PubSubEvent<INavigationError>
{
}
