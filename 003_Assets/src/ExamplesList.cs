/*
 * Panel starts hidden; ShowHide toggles it and scrolls its Content back to the origin each time.
 */
using UnityEngine;

public class ExamplesList : MonoBehaviour
{
    public RectTransform Content;

    private void Start()
    {
        gameObject.SetActive(false);
    }

    public void ShowHide()
    {
        gameObject.SetActive(!gameObject.activeSelf);
        Content.localPosition = Vector3.zero;
    }
}
