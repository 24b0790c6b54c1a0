/*
 * Builds TateguAction objects from registered JSON action data, with each one tied to a single
 * part instance. Register stores the data set. IsTarget takes a part code and an instance id,
 * scans the data for actions whose first unit targets that code, and caches each match under the
 * key "name@instanceId". Create later looks up the same key and wraps the unit with the serialized
 * animation length, so IsTarget must have run for a key before Create can find it. Clear drops
 * both the data and the cache.
 */
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.TateguSimulation
{
    public class ActionFactory : SingletonMonoBehaviour<ActionFactory>
    {
        [SerializeField]
        private float AnimationLength = 2f;

        /// <summary>
        /// Stays null until Register is called, and IsTarget returns null while it is null.
        /// </summary>
        private JsonActionData actionInfo = null;

        /// <summary>
        /// Cache filled by IsTarget and read by Create; keys join the action name and the part
        /// instance id with "@".
        /// </summary>
        private Dictionary<string, JsonActionData.JsonActionUnit> actionUnitDic =
                     new Dictionary<string, JsonActionData.JsonActionUnit>();

        public void Register(JsonActionData jsonActionData)
        {
            this.actionInfo = jsonActionData;
        }

        public void Clear()
        {
            this.actionInfo = null;
            this.actionUnitDic.Clear();
        }

        public TateguAction Create(string actionId)
        {
            DebugWindow.Logging.Debug("Action Id : " + actionId);
            try
            {
                // The indexer throws KeyNotFoundException for a key IsTarget never added; the
                // catch below turns that into a null result.
                var actionUnit = this.actionUnitDic[actionId];
                if (actionUnit != null)
                {
                    return new TateguAction(actionUnit, this.AnimationLength);
                }
            }
            catch (KeyNotFoundException)
            {
                DebugWindow.Logging.Debug("There is no action.");
            }

            return null;
        }

        public List<string> IsTarget(string code, string instanceId)
        {
            if (this.actionInfo == null)
            {
                return null;
            }

            DebugWindow.Logging.Debug("IsTarget - code : " + code);
            DebugWindow.Logging.Debug("IsTarget - instanceId : " + instanceId);

            var list = new List<string>();

            foreach (var actionUnit in this.actionInfo.ActionData)
            {
                // Only the first unit of each entry is checked against the code and supplies the
                // action name.
                var action = actionUnit.ActionUnit[0];
                if (action.targets.Contains(code))
                {
                    var actionIdentity = action.name + "@" + instanceId;
                    // Add throws ArgumentException on an existing key, so the same code reaching
                    // IsTarget twice for one instance id without a Clear in between raises.
                    this.actionUnitDic.Add(actionIdentity, actionUnit);
                    list.Add(action.name);
                    DebugWindow.Logging.Debug("Add Action Id : " + actionIdentity);
                }
            }

            // An empty result is returned as null, so callers test for null only.
            if (list.Count > 0)
            {
                return list;
            }

            return null;
        }
    }
}
