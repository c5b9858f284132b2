/*
 * A Prism pub/sub event with no payload; publishing it only signals subscribers.
 */
using Prism.Events;

namespace PrinoTec.Shared.Events;

public sealed class ApprovalStatusChangedEvent : PubSubEvent
{

}
