/*
 * Raises onClicked whenever any collider enters this object's trigger, whatever that collider is.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.VRMode
{
  public class CollidionDetector : MonoBehaviour
  {
    [System.Serializable]
    public class OnClickEvent : UnityEvent { }

    [SerializeField]
    public OnClickEvent onClicked;

    private void OnTriggerEnter(Collider collider)
    {
      onClicked?.Invoke();
    }
  }
}
