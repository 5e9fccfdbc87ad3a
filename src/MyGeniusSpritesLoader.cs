/*
 * Loads one character's base body-part, eye and lip sprites from its asset bundle into static
 * fields for other code to read, then calls the callback once all loads have returned.
 * CheckMyGeniusSprites then reports whether all five base parts were found.
 */
using System;
using UnityEngine;

public static class MyGeniusSpritesLoader
{
    public static Sprite body, head, leftHand, rightHand, legs;
    public static Sprite[] eyesArray, lipsArray;


    public static void LoadMyGeniusSprites(Character character, Action callback)
    {
        var index = (int) character;
        var bundle = $"char{index}";

        // Base parts use skill slot 8 at level 0, with item numbers 0, 1, 2, 3 and 5, matching the
        // pattern ItemData.GetSprite builds.
        body = Singleton<AssetsLoader>.Instance.LoadAsset(bundle, "skill8-item0level0");
        head = Singleton<AssetsLoader>.Instance.LoadAsset(bundle, "skill8-item1level0");
        leftHand = Singleton<AssetsLoader>.Instance.LoadAsset(bundle, "skill8-item2level0");
        rightHand = Singleton<AssetsLoader>.Instance.LoadAsset(bundle, "skill8-item3level0");
        legs = Singleton<AssetsLoader>.Instance.LoadAsset(bundle, "skill8-item5level0");

        eyesArray = new Sprite[4];
        eyesArray[0] = Singleton<AssetsLoader>.Instance.LoadAsset(bundle, "eyes-eyes_closed");
        eyesArray[1] = Singleton<AssetsLoader>.Instance.LoadAsset(bundle, "eyes-eyes_half-closed");
        eyesArray[2] = Singleton<AssetsLoader>.Instance.LoadAsset(bundle, "eyes-eyes_open");
        eyesArray[3] = Singleton<AssetsLoader>.Instance.LoadAsset(bundle, "eyes-eyes_turned");

        // Only characters with an index below 10 get lips. For the rest, lipsArray keeps whatever
        // an earlier call left, or null.
        if (index < 10)
        {
            lipsArray = new Sprite[5];
            lipsArray[0] = Singleton<AssetsLoader>.Instance.LoadAsset(bundle, "mouth-lips_0");
            lipsArray[1] = Singleton<AssetsLoader>.Instance.LoadAsset(bundle, "mouth-lips_a");
            lipsArray[2] = Singleton<AssetsLoader>.Instance.LoadAsset(bundle, "mouth-lips_s");
            lipsArray[3] = Singleton<AssetsLoader>.Instance.LoadAsset(bundle, "mouth-lips_y");
            lipsArray[4] = Singleton<AssetsLoader>.Instance.LoadAsset(bundle, "mouth-lips_z");
        }
        
        callback();
    }


    public static bool CheckMyGeniusSprites()
    {
        // Only the five base parts are checked; eyes and lips are not.
        if (body == null || head == null || leftHand == null || rightHand == null || legs == null) return false;

        return true;
    }
}
