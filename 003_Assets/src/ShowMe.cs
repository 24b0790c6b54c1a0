/*
 * Hides this object's Canvas for half a second after start, then shows it; returning IEnumerator
 * makes Start a coroutine.
 */
using UnityEngine;
using System.Collections;

public class ShowMe : MonoBehaviour
{
    private IEnumerator Start()
    {
        var canvasSelf = GetComponent<Canvas>();
        canvasSelf.enabled = false;
        yield return new WaitForSeconds(0.5f);
        canvasSelf.enabled = true;
    }
}
