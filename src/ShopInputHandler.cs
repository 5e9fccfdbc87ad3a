/*
 * Switches the shop between its main menu and its gems, energy and inventory submenus by toggling
 * a panel and a title object for each. A back button is shown while any submenu is open. It also
 * sets the CanvasScaler match on the object tagged "UI Canvas": 0 (width) while the inventory is
 * open and 0.5 after returning to the main menu. Leaving the shop loads the main scene.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class ShopInputHandler : MonoBehaviour
{
    [SerializeField] private GameObject shopMenu;
    [SerializeField] private GameObject gemsMenu;
    [SerializeField] private GameObject energyMenu;
    [SerializeField] private GameObject inventoryMenu;
    [SerializeField] private GameObject backButton;

    [SerializeField] private GameObject shopMenuText;
    [SerializeField] private GameObject gemsMenuText;
    [SerializeField] private GameObject energyMenuText;
    [SerializeField] private GameObject inventoryMenuText;

    public void ExitShop()
    {
        MusicManager.Instance.Click();
        SceneLoader.LoadScene(QZScene.MainScene);
    }

    /// <summary>
    /// When directly is true, the click sound is skipped. The panels switch the same way either
    /// way.
    /// </summary>
    public void GemsMenu(bool directly = false)
    {
        if (!directly)
        {
            MusicManager.Instance.Click();
        }

        shopMenu.SetActive(false);
        shopMenuText.SetActive(false);
        gemsMenu.SetActive(true);
        backButton.SetActive(true);
        gemsMenuText.SetActive(true);
    }

    public void EnergyMenu(bool directly = false)
    {
        if (!directly)
        {
            MusicManager.Instance.Click();
        }

        shopMenu.SetActive(false);
        shopMenuText.SetActive(false);
        energyMenu.SetActive(true);
        backButton.SetActive(true);
        energyMenuText.SetActive(true);
    }

    public void InventoryMenu()
    {
        MusicManager.Instance.Click();

        shopMenu.SetActive(false);
        shopMenuText.SetActive(false);
        inventoryMenu.SetActive(true);
        backButton.SetActive(true);
        inventoryMenuText.SetActive(true);
        SetCanvasScaler(0);
    }

    /// <summary>
    /// The inventory is checked first and closed through its ShopInventoryController. Otherwise,
    /// both the gems and energy panels are hidden, whichever one was open.
    /// </summary>
    public void BackButton(bool withSound = true)
    {
        if (withSound)
        {
            MusicManager.Instance.Click();
        }

        if (inventoryMenu.activeSelf == true)
        {
            inventoryMenu.GetComponent<ShopInventoryController>().CloseInventory();
            inventoryMenuText.SetActive(false);
            inventoryMenu.SetActive(false);
        }
        else
        {
            gemsMenuText.SetActive(false);
            gemsMenu.SetActive(false);
            energyMenuText.SetActive(false);
            energyMenu.SetActive(false);
        }

        backButton.SetActive(false);
        shopMenu.SetActive(true);
        shopMenuText.SetActive(true);
        SetCanvasScaler(0.5f);
    }

    /// <summary>
    /// Looks the canvas up by tag on every call. Only the main menu and inventory paths change the
    /// match value.
    /// </summary>
    private void SetCanvasScaler(float match)
    {
        GameObject.FindGameObjectWithTag("UI Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = match;
    }
}
