/*
 * Decides which single action a group of parts runs after a tap. OnTapped either invokes the
 * subscribed handlers or, when there are none, stores a copy of the tapped action names. On the
 * next LateUpdate the pending name held by the most parts in the segment is chosen. The other
 * pending names are stripped from each part's list, the winner is attached to every part, and the
 * pending list is cleared so the step runs once per tap.
 */
using Assets.Scripts.Core.StructData;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.TateguSimulation
{
    public class ActionHandler : MonoBehaviour
    {
        private List<string> pendingAction;

        /// <summary>
        /// Only the window from Offset to Offset + Count of the backing array is visited.
        /// </summary>
        public ArraySegment<Part> parts;

        public event Action TateguActionEventHandlers;

        private void LateUpdate()
        {
            if (this.pendingAction != null)
            {
                DebugWindow.Logging.Debug("Pending action is not null.");

                string targetAction = null;
                var maxCount = 0;

                foreach (var action in this.pendingAction)
                {
                    DebugWindow.Logging.Debug("action : " + action);
                    var partCount = 0;
                    for (var i = this.parts.Offset; i < this.parts.Offset + this.parts.Count; ++i)
                    {
                        var actions = this.parts.Array[i].GetActionProperty().GetActionList();
                        if (actions != null && actions.Contains(action))
                        {
                            ++partCount;
                        }
                    }

                    // Strict comparison keeps the earliest name on a tie. With pending [open,
                    // slide] and two parts holding each, open wins. If no part holds any name,
                    // targetAction stays null.
                    if (maxCount < partCount)
                    {
                        targetAction = action;
                        maxCount = partCount;
                    }

                    DebugWindow.Logging.Debug("Primary action : " + targetAction);
                }

                for (var i = this.parts.Offset; i < this.parts.Offset + this.parts.Count; ++i)
                {
                    var actionProperty = this.parts.Array[i].GetActionProperty();

                    // With a single pending name nothing is removed, since that name is the
                    // winner.
                    if (this.pendingAction.Count > 1)
                    {
                        foreach (var action in this.pendingAction)
                        {
                            if (action != targetAction)
                            {
                                actionProperty.RemoveAction(action);
                            }
                        }
                    }

                    // Called for every part in the segment, even one whose list lacks the winner;
                    // AttachAction then gets null from the factory and leaves the part with no
                    // running action.
                    actionProperty.AttachAction(targetAction, this, this.parts.Array[i]);
                }

                this.pendingAction = null;
            }
        }

        public void OnTapped(List<string> actionList)
        {
            if (this.TateguActionEventHandlers == null)
            {
                DebugWindow.Logging.Debug("TateguActionEventHandlers is null.");
                // Copied so that later changes to the caller's list do not alter the pending set.
                this.pendingAction = new List<string>(actionList);
                return;
            }
            DebugWindow.Logging.Debug("Invoke TateguActionEventHandlers.");
            this.TateguActionEventHandlers();
        }
    }
}
