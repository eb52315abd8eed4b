/*
 * Close hides the linked highlight object, when one is set, and then deactivates this menu's own
 * GameObject.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Menu : MonoBehaviour
{
    public GameObject dependency, associatedHighlight;
    public ScrollRect associatedScrollRect;

    public void Close()
    {
        if (associatedHighlight != null)
            associatedHighlight.SetActive(false);
        gameObject.SetActive(false);
    }
}
