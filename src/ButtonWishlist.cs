/*
 * Hides the button when the demo is disabled in GameplaySettings or on mobile, and makes clicks
 * open demoURL.
 */
using UnityEngine;
using UnityEngine.UI;
using Grammarian;

public class ButtonWishlist : MonoBehaviour
{
    public string demoURL = "https://store.steampowered.com/app/1578880";

    private void Start()
    {
        if (!GameplaySettings.Instance.EnableDemo || Application.isMobilePlatform)
        {
            this.gameObject.SetActive(false);
        }
        // The listener is added even when the button is hidden.
        GetComponent<Button>().onClick.AddListener(Wishlist);
    } 

    private void Wishlist()
    {
        Application.OpenURL(demoURL);
    }
}
