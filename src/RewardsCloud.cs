/*
 * Shows reward "cloud" pop-ups one at a time: the cloud grows in, may count a bonus number up,
 * then flies to a target while shrinking. LaunchRewardCloud wraps each request in an Action and
 * queues it. CheckForAnimations runs the next one when none is playing, and the Cloud coroutine
 * clears the _showingAnimation flag and calls CheckForAnimations when it ends, which chains the
 * queue. The CloudTypes extensions map each type to indexes in the serialized sprite arrays. Gems
 * and Charisma finish at the gem glow and count up the total-gems label, while Exp and Book finish
 * at the book place and hide the cloud.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class CloudTypesExtention
{
    /// <summary>
    /// Index into mainSprites: Gems 0, Exp 1, Charisma 2, Book 3, and -1 for any other value.
    /// </summary>
    public static int MainSpriteIndex(this CloudTypes ct)
    {
        switch (ct)
        {
            case CloudTypes.Gems:
                return 0;
            case CloudTypes.Exp:
                return 1;
            case CloudTypes.Book:
                return 3;
            case CloudTypes.Charisma:
                return 2;
            default:
                return -1;
        }
    }

    /// <summary>
    /// Index into bgSprites for bgImage1. Book gets -1 and never uses it, because
    /// LaunchLevelUpCloud hides bgImage1 instead.
    /// </summary>
    public static int BG1SpriteIndex(this CloudTypes ct)
    {
        switch (ct)
        {
            case CloudTypes.Gems:
                return 2;
            case CloudTypes.Exp:
                return 2;
            case CloudTypes.Book:
                return -1;
            case CloudTypes.Charisma:
                return 2;
        }
        return -1;
    }

    /// <summary>
    /// Index into bgSprites for bgImage2; Gems and Charisma share sprite 0.
    /// </summary>
    public static int BG2SpriteIndex(this CloudTypes ct)
    {
        switch (ct)
        {
            case CloudTypes.Gems:
                return 0;
            case CloudTypes.Exp:
                return 1;
            case CloudTypes.Book:
                return 2;
            case CloudTypes.Charisma:
                return 0;
            default:
                return -1;
        }
    }
}

public class RewardsCloud : MonoBehaviour
{
    [SerializeField] private Image bgImage1;
    [SerializeField] private Image bgImage2;
    [SerializeField] private Image mainImage;
    [SerializeField] private TextMeshProUGUI bonus;
    [SerializeField] private TextMeshProUGUI totalGems;
    [SerializeField] private GameObject gemGlow;
    [SerializeField] private Transform gemGlowPlace;
    [SerializeField] private Transform bookPlace;

    [SerializeField] private Sprite[] mainSprites;
    [SerializeField] private Sprite[] bgSprites;

    [SerializeField] private float _rewardInAnimationSpeed;
    [SerializeField] private float _rewardInSlowAnimationSpeed;
    [SerializeField] private float _rewardOutAnimationSpeed;
    [SerializeField] private float _countBonusAnimationSpeed;

    /// <summary>
    /// Yellow is used for the gems, charisma and level text, and blue for the experience text.
    /// </summary>
    private readonly Color _yellow = new Color(0.99f, 0.86f, 0.08f);
    private readonly Color _blue = new Color(0.08f, 0.86f, 0.99f);

    /// <summary>
    /// Pending clouds, each a closure that captures its own values and callback.
    /// </summary>
    private Queue<Action> _animationsToBeShown = new Queue<Action>();
    /// <summary>
    /// True from the moment a cloud is dequeued until its Cloud coroutine ends.
    /// </summary>
    private bool _showingAnimation;

    /// <summary>
    /// For Book, startRewardValue is the level shown and endRewardValue is ignored. An unknown type
    /// queues nothing, and the CheckForAnimations call then finds an empty queue.
    /// </summary>
    public void LaunchRewardCloud(CloudTypes cloudType, Action callback, int startRewardValue, int endRewardValue = 0)
    {
        Action animation = null;
        switch (cloudType)
        {
            case CloudTypes.Gems:
                animation = () => LaunchGemsCloud(startRewardValue, endRewardValue, callback);
                break;
            case CloudTypes.Exp:
                animation = () => LaunchExpCloud(startRewardValue, endRewardValue, callback);
                break;
            case CloudTypes.Charisma:
                animation = () => LaunchCharismaCloud(startRewardValue, endRewardValue, callback);
                break;
            case CloudTypes.Book:
                animation = () => LaunchLevelUpCloud(startRewardValue, callback);
                break;
        }
        if (animation != null)
        {
            _animationsToBeShown.Enqueue(animation);
        }
        // While a cloud is playing, the new one waits; the end of Cloud starts it.
        if (!_showingAnimation)
        {
            CheckForAnimations();
        }
    }

    private void CheckForAnimations()
    {
        if (_animationsToBeShown.Count > 0)
        {
            // Exp and Book clouds deactivate this object when they end, and Unity cannot start
            // coroutines on an inactive object, so it is turned back on before the next one runs.
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            _animationsToBeShown.Dequeue()();
            _showingAnimation = true;
        }
    }
    private void LaunchGemsCloud(int startGems, int endGems, Action callback)
    {
        // Undoes the scale and rotation left by MakeObjGlow and turns bgImage1 back on after a
        // level-up cloud hid it.
        ResetBgImage();
        BasicAnimationConfig();
        MusicManager.Instance.Gems(true);
        mainImage.sprite = mainSprites[CloudTypes.Gems.MainSpriteIndex()];
        bgImage2.sprite = bgSprites[CloudTypes.Gems.BG2SpriteIndex()];
        bgImage1.sprite = bgSprites[CloudTypes.Gems.BG1SpriteIndex()];
        // The starting value is shown right away; BonusCounter replaces it only if the end value
        // differs.
        bonus.text = startGems.ToString();
        bonus.color = _yellow;
        StartCoroutine(Cloud(startGems, endGems, CloudTypes.Gems, callback));
    }
    private void LaunchExpCloud(int startExp, int endExp, Action callback)
    {
        ResetBgImage();
        BasicAnimationConfig();
        mainImage.sprite = mainSprites[CloudTypes.Exp.MainSpriteIndex()];
        bgImage2.sprite = bgSprites[CloudTypes.Exp.BG2SpriteIndex()];
        bgImage1.sprite = bgSprites[CloudTypes.Exp.BG1SpriteIndex()];
        bonus.text = startExp.ToString();
        bonus.color = _blue;
        StartCoroutine(Cloud(startExp, endExp, CloudTypes.Exp, callback));
        // The experience cloud also runs the glow on bgImage2 alongside the main animation.
        StartCoroutine(MakeObjGlow(bgImage2.gameObject));
    }

    private void LaunchCharismaCloud(int startGems, int endGems, Action callback)
    {
        ResetBgImage();
        BasicAnimationConfig();
        MusicManager.Instance.Gems(true);
        mainImage.sprite = mainSprites[CloudTypes.Charisma.MainSpriteIndex()];
        bgImage2.sprite = bgSprites[CloudTypes.Charisma.BG2SpriteIndex()];
        bgImage1.sprite = bgSprites[CloudTypes.Charisma.BG1SpriteIndex()];
        bonus.text = startGems.ToString();
        bonus.color = _yellow;
        StartCoroutine(Cloud(startGems, endGems, CloudTypes.Charisma, callback));
    }

    private void LaunchLevelUpCloud(int lvl, Action callback)
    {
        ResetBgImage();
        LevelUpAnimationConfig();
        MusicManager.Instance.LevelUp();
        mainImage.sprite = mainSprites[CloudTypes.Book.MainSpriteIndex()];
        bgImage2.sprite = bgSprites[CloudTypes.Book.BG2SpriteIndex()];
        bgImage1.gameObject.SetActive(false);
        bonus.text = lvl.ToString();
        bonus.color = _yellow;
        // Passing 0 for both values skips the bonus count, so the level text stays as set above.
        StartCoroutine(Cloud(0, 0, CloudTypes.Book, callback));
    }

    private void ResetBgImage()
    {
        bgImage2.gameObject.transform.localScale = Vector3.one;
        bgImage2.gameObject.transform.localRotation = Quaternion.identity;
        bgImage2.gameObject.SetActive(true);
        bgImage1.gameObject.transform.localScale = Vector3.one;
        bgImage1.gameObject.transform.localRotation = Quaternion.identity;
        bgImage1.gameObject.SetActive(true);
    }

    /// <summary>
    /// Layout for the reward clouds: bonus text below the icon, and larger backgrounds than the
    /// level-up layout.
    /// </summary>
    private void BasicAnimationConfig()
    {
        bonus.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -100f);
        mainImage.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(225f, 225f);
        bgImage2.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(500f, 500f);
        bgImage1.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(500f, 500f);
    }

    /// <summary>
    /// Level-up layout: text moved above center, a larger icon and smaller backgrounds.
    /// </summary>
    private void LevelUpAnimationConfig()
    {
        bonus.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 40f);
        mainImage.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(300f, 300f);
        bgImage2.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(400f, 400f);
        bgImage1.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(400f, 400f);
    }

    /// <summary>
    /// t grows by speed times frame time, so the count takes about 1/speed seconds; a speed of 2
    /// gives roughly half a second. The int cast truncates, so the final line sets the exact end
    /// value.
    /// </summary>
    private IEnumerator BonusCounter(int start, int end)
    {
        var t = 0f;
        while (t < 1)
        {
            bonus.text = ((int)Mathf.Lerp(start, end, t)).ToString();
            t += _countBonusAnimationSpeed * Time.deltaTime;
            yield return null;
        }
        bonus.text = end.ToString();
    }

    /// <summary>
    /// Runs in three phases. An eased grow-in goes to 0.75 scale, a linear grow goes to full size,
    /// and a fly-out moves toward the target while shrinking. After that the cloud resets and the
    /// queue moves on.
    /// </summary>
    private IEnumerator Cloud(int startRewardValue, int endRewardValue, CloudTypes ct, Action callback)
    {
        var t = 0f;

        transform.localScale = Vector3.zero;

        while (transform.localScale.x < .75f)
        {
            // Lerping from the current scale with a growing t gives a fast start that slows down;
            // the loop ends once x reaches 0.75.
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, t);

            t += _rewardInAnimationSpeed * Time.deltaTime;
            yield return null;
        }
        if (startRewardValue != endRewardValue)
        {
            StartCoroutine(BonusCounter(startRewardValue, endRewardValue));
        }
        // Starting t at the current scale keeps the linear phase continuous: ending phase one at
        // 0.8 gives t = 0.8, and Lerp(0, 1, 0.8) is 0.8.
        t = transform.localScale.x / Vector3.one.x;
        while (t < 1)
        {
            transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t);

            t += _rewardInSlowAnimationSpeed * Time.deltaTime;
            yield return null;
        }

        var startPoint = transform.position;
        var destinationPoint = Vector3.zero;
        if (ct == CloudTypes.Exp || ct == CloudTypes.Book)
        {
            destinationPoint= bookPlace.position;
        }
        else
        {
            destinationPoint = gemGlowPlace.position;
        }
        t = 0;
        while (t < 1)
        {
            transform.position = Vector3.Lerp(startPoint, destinationPoint, t);
            transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);

            t += _rewardOutAnimationSpeed * Time.deltaTime;
            yield return null;
        }
        // Resets scale and local position so the next cloud starts centered at zero size.
        transform.localScale = Vector3.zero;
        transform.localPosition = Vector3.zero;

        if (ct == CloudTypes.Book)
        {
            // Copies the level text into the label that is the first child of the book place.
            bookPlace.GetChild(0).GetComponent<TextMeshProUGUI>().text = bonus.text;
        }

        if (ct == CloudTypes.Exp || ct == CloudTypes.Book)
        {
            gameObject.SetActive(false);
        }
        else
        {
            // Gems and Charisma clouds stay active so these two coroutines can run after the cloud
            // has vanished.
            StartCoroutine(CountTotalGems(endRewardValue));
            StartCoroutine(MakeObjGlow(gemGlow));
        }

        if (callback != null)
            callback();

        // The flag is cleared after the callback so that CheckForAnimations can start the next
        // queued cloud.
        _showingAnimation = false;
        CheckForAnimations();
    }

    private IEnumerator CountTotalGems( int gemsToAdd)
    {
        // Reads the player's current gem total and counts up to it from that total minus the
        // reward; with 150 gems and 30 added the label runs from 120 to 150.
        var endGems = GameController.Instance.MyPlayerContext.Gems;
        var startGems = endGems - gemsToAdd;
        var t = 0f;
        while (t < 1)
        {
            totalGems.text = ((int)Mathf.Lerp(startGems, endGems, t)).ToString();
            t += _countBonusAnimationSpeed * Time.deltaTime;
            yield return null;
        }

        totalGems.text = endGems.ToString();
    }

    /// <summary>
    /// Scale grows by frame time, taking about one second up and one second down, while the object
    /// turns 200 degrees per second. The object is then reset to zero scale and no rotation.
    /// </summary>
    private IEnumerator MakeObjGlow(GameObject obj)
    {
        obj.transform.localScale = Vector3.zero;
        obj.transform.localRotation = Quaternion.identity;
        obj.SetActive(true);
        while (obj.transform.localScale.x < 1)
        {
            obj.transform.localScale = new Vector3(obj.transform.localScale.x + Time.deltaTime, obj.transform.localScale.y + Time.deltaTime, 1);
            obj.transform.Rotate(0f, 0f, 200 * Time.deltaTime);
            yield return null;
        }
        while (obj.transform.localScale.x > 0)
        {
            obj.transform.localScale = new Vector3(obj.transform.localScale.x - Time.deltaTime, obj.transform.localScale.y - Time.deltaTime, 1);
            obj.transform.Rotate(0f, 0f, 200 * Time.deltaTime);
            yield return null;
        }
        obj.transform.localScale = Vector3.zero;
        obj.transform.localRotation = Quaternion.identity;
    }
}
