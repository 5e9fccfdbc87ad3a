/*
 * Handles the achievements window's buttons: closing the window with a shrink animation, and
 * claiming an achievement's reward from the server. After a successful claim it stores the new
 * gems and achievement data, then refreshes the main scene's badge and gem counter. It also hides
 * the claimed button and raises GemsCollectedEvent so the list redraws.
 */
using JSTP.Types;
using JSTP.Constants;
using UnityEngine;
using UnityEngine.Analytics;

public class AchievementsInputHandler : MonoBehaviour
{
    [SerializeField] GameObject achievementsWindow;
    [SerializeField] GameObject achievementsController;

    public event GemsCollectedDelegate GemsCollectedEvent;

    public delegate void GemsCollectedDelegate();

    public void ExitButton()
    {
        MusicManager.Instance.Click();
        // The back panel is looked up before the animation starts, so the completion callback can
        // hide it after the window is destroyed.
        GameObject backPanel = GameObject.FindGameObjectWithTag("Back Panel");

        UIObjectsScaler.Instance.ScaleObject(achievementsWindow, ScalingDirections.Down, ScalingModes.Window, () =>
        {
            Destroy(achievementsWindow);
            backPanel.SetActive(false);
        });
    }

    public void CollectGems(GameObject thisButton, int index)
    {
        Analytics.CustomEvent("AchievementGained");
        ConnectionController.Instance.GetAchievementReward(new JSNumber(index), (args, error) =>
        {
            if (error != null)
            {
                Debug.Log("Can't get achievement reward");
            }
            else
            {
                Debug.Log(args);

                MusicManager.Instance.Achievement();

                // The first reply element is an object holding "gems" and "achievements". Gems are
                // stored before UpdatePlayerGemsWithAnimation runs, because that counter counts up
                // from the displayed number toward the stored total.
                JSObject data = (JSObject)args[0];
                GameController gameController = GameController.Instance;
                gameController.SetGems((int)(JSNumber)data["gems"]);
                gameController.MyPlayerContext.ParseAchievements((JSObject)data["achievements"]);

                MainSceneController mainController = GameObject.FindGameObjectWithTag("Main Scene").GetComponent<MainSceneController>();
                mainController.CheckAchievementsNotification();
                mainController.UpdatePlayerGemsWithAnimation();
                
                thisButton.SetActive(false);

                GemsCollectedEvent();
            }
        });
    }
}
