/*
 * Singleton that sets its GameObject active or inactive and records that state in isEnable.
 */
using UnityEngine;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts
{
    public class BaseField : SingletonMonoBehaviour<BaseField>
    {
        public bool isEnable { get; private set;} = true;

        public void StatusChange(bool status)
        {
            this.isEnable = status;
            this.gameObject.SetActive(status);
        }
    }
}
