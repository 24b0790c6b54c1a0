/*
 * Delivers an event by bubbling up the transform hierarchy. Starting at target, each object's
 * EventReciever components are checked for one whose type matches, and the first match receives
 * args, which ends the search.
 */
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Core.Utils
{
    public static class EventSender
    {
        //------------------------------------------------------
        // Enum
        //------------------------------------------------------
        public enum EventType
        {
            None = 0,
            TreasureHuntSelect = 1,
        }

        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public static void SendEvents(Transform target, EventType eventType, object args = null)
        {
                var t = target;
                // A null target or no match up to the root sends nothing; for example, a child
                // inside a panel with a TreasureHuntSelect receiver reaches the panel's handlers.
                while(t != null)
                {
                    var receiver = t.GetComponents<EventReciever>().FirstOrDefault(i => i.EventType == eventType);
                    if(receiver != null)
                    {
                        receiver.SendEvent(args);
                        return;
                    }
                    t = t.parent;
                }
        }
    }
}
