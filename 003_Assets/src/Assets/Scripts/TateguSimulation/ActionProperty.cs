/*
 * Holds, for one part, the action names it can run and the one action currently playing. Awake
 * fixes an ID unique to the instance. AddAction asks ActionFactory for the names matching a code,
 * which registers them under "name@ID". AttachAction later builds the same key to create the
 * action. Update then ticks that action every frame until its OnComplete clears it.
 */
using Assets.Scripts.Core.StructData;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.TateguSimulation
{
    public class ActionProperty : MonoBehaviour
    {
        private List<string> ActionNameList;
        private TateguAction myAction;

        [SerializeField]
        private string ID;

        private void Awake()
        {
            // The instance id in hexadecimal, so 255 becomes "ff" and a negative id gives its
            // two's-complement form.
            this.ID = Convert.ToString(this.GetInstanceID(), 16);
        }

        private void Update()
        {
            this.myAction?.Update(Time.deltaTime);
        }

        public void AddAction(string code)
        {
            // Replaces the whole list; the list becomes null when no action targets the code.
            this.ActionNameList = ActionFactory.Instance.IsTarget(code, this.ID);
        }

        public void RemoveAction(string action)
        {
            if (this.ActionNameList != null && this.ActionNameList.Contains(action))
            {
                DebugWindow.Logging.Debug("Action was removed : " + action);
                this.ActionNameList.Remove(action);
            }
        }

        public List<string> GetActionList()
        {
            return this.ActionNameList;
        }

        public void AttachAction(string action, ActionHandler handler, Part target)
        {
            var actionId = action + "@" + this.ID;
            DebugWindow.Logging.Debug("Action Identity : " + actionId);
            // Replaces any running action; a missing key yields null, which stops the previous
            // action from being ticked.
            this.myAction = ActionFactory.Instance.Create(actionId);

            if (this.myAction != null)
            {
                this.myAction.Initialize(handler, target);
                this.myAction.OnComplete += this.OnActionCompleted;
            }
        }

        public void OnActionCompleted()
        {
            this.myAction = null;
        }

        public string GetID()
        {
            return this.ID;
        }
    }
}
