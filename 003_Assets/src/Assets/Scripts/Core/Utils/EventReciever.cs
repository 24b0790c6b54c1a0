/*
 * A component that pairs an event type with handlers assigned in the inspector. EventSender finds
 * it by that type on an object or one of its ancestors and passes an argument through SendEvent to
 * the registered handlers.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Core.Utils
{
    public sealed class EventReciever : MonoBehaviour
    {
        //------------------------------------------------------
        // Public: Property
        //------------------------------------------------------
        public EventSender.EventType EventType
        {
            get
            {
                return(this.eventType);
            }
        }

        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public void SendEvent(object args)
        {
            // With no handlers assigned, nothing is called.
            this.handlers?.Invoke(args);
        }

        //------------------------------------------------------
        // Private: Member
        //------------------------------------------------------
        [SerializeField]
        private EventSender.EventType eventType;
        [SerializeField]
        private UnityEvent<object> handlers;
    }
}
