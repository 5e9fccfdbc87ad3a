using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;

// Class for controlling all ads.
public class AdsController : MonoBehaviour
{
    [SerializeField]
    private BonusController bonusController;
    
    private ShowOptions showOptions;
    private readonly string _zone = "rewardedVideo";

    // This method is used to show ad bonus.
    private void ShowBonusButton()
    {
        bonusController.SetBonusWindow(GameController.Instance.MyPlayerContext.NewBonus);
        bonusController.ShowBonusButton();
    }

    // This method is used to remove skill ad bonuses from the professional window.
    public void UpdateSkillBoosts()
    {
        bonusController.ShowSkillBoosts();
    }

    // This method is used to show the window with ad bonus when it's loaded.
    public void ShowBonusButtonWhenAdReady()
    {
        // The callback is set here, so ShowAd relies on this having run first; otherwise no reward
        // callback is attached.
        showOptions = new ShowOptions {resultCallback = AdCallbackHandler};
        StartCoroutine(WaitForAd());
    }

    // This method is used to wait for the bool to change and to show bonus buttons.
    private IEnumerator WaitForAd()
    {
        // Checks once every frame until the rewarded video zone has an ad ready; the bonus button
        // never appears before that.
        while (!Advertisement.IsReady(_zone))
        {
            yield return null;
        }

        ShowBonusButton();
    }

    // This method is used to actually show the ad.
    // This method also changes the value of connection controller timeout to true, so player will not disconnect from game he is subscribed to when ad will be loaded.
    public void ShowAd()
    {
        // This is set before the ad takes focus, so pausing the game for the ad does not drop the
        // connection. It is cleared again in the result callback.
        GameController.Instance.KeepConnectionOnPause = true;
        Advertisement.Show(_zone, showOptions);
    }

    // This method is used to get which option the player has chosen for ad (skipping or listening till the end or ad error).
    private void AdCallbackHandler(ShowResult result)
    {
        // Cleared on every result, so skipped and failed ads also restore the normal pause
        // behavior.
        GameController.Instance.KeepConnectionOnPause = false;
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("Ad Finished. Rewarding player...");
                // Only a finished ad asks the server for the reward.
                bonusController.AdWatched();
                break;
            case ShowResult.Skipped:
                Debug.Log("Ad skipped. Son, I am dissapointed in you");
                break;
            case ShowResult.Failed:
                Debug.Log("I swear this has never happened to me before");
                break;
        } 
    }
}
