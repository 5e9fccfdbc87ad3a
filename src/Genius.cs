/*
 * Builds an on-screen character from layered UI images and tracks the items drawn on it. SetGenius
 * takes sprites either from the player's preloaded set or from the character's asset folder, saves
 * the resulting base sprites, then applies any item strings it was given. Equipped items and
 * try-on items are kept in two lists and redrawn in a fixed order: base sprites, then equipped,
 * then try-ons, so later layers win for the same slot. The same lists feed the skill totals and
 * the drag-off lookups. SetGenius must run first, because it sets gameController and the base
 * sprites the other methods rely on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System;
using System.Collections.Generic;
using JSTP.Types;

public class Genius : MonoBehaviour
{
    /// <summary>
    /// Each of these scene objects carries an Image. bothHands is the single image shown instead of
    /// leftHand and rightHand for two-handed items.
    /// </summary>
    [SerializeField] private GameObject legs;
    [SerializeField] private GameObject body;
    [SerializeField] private GameObject rightHand;
    [SerializeField] private GameObject leftHand;
    [SerializeField] private GameObject bothHands;
    [SerializeField] private GameObject eyes;
    [SerializeField] private GameObject mouth;
    [SerializeField] private GameObject head;
    /// <summary>
    /// Prefab for the extra images that SetMirrorParts lays over a part. inventoryItemPrefab is
    /// instantiated only to parse item strings into InventoryItem data.
    /// </summary>
    [SerializeField] private GameObject extraGeniusPartPrefab;
    [SerializeField] private Animator animator;
    [SerializeField] private GameObject inventoryItemPrefab;

    /// <summary>
    /// Base sprites captured at the end of SetGenius. SetDefaultParts restores head, hands and legs
    /// from them before items are redrawn.
    /// </summary>
    private Sprite legsSprite;
    private Sprite bodySprite;
    private Sprite rightHandSprite;
    private Sprite leftHandSprite;
    private Sprite eyesSprite;
    private Sprite mouthSprite;
    private Sprite headSprite;
    private GameController gameController;

    /// <summary>
    /// Integer value of the Character passed to SetGenius. It is compared with the player's
    /// GeniusIndex and used to build the asset folder name.
    /// </summary>
    public int geniusIndex;
    /// <summary>
    /// equippedItems holds the worn items, and tryItems holds the shop try-ons drawn over them.
    /// SetGenius clears both on each call.
    /// </summary>
    private List<InventoryItem> equippedItems = new List<InventoryItem>();
    private List<InventoryItem> tryItems = new List<InventoryItem>();
    private List<GameObject> mirrorExtras = new List<GameObject>();

    public void SetGenius(string[] parts, Character character, bool isFightSession = false, bool isRightSideGenius = false)
    {
        // Clearing both lists first means a reused Genius keeps nothing from the previous
        // character.
        equippedItems.Clear();
        tryItems.Clear();
        // The extra mirror images of the last setting go with it.
        foreach(GameObject extra in mirrorExtras)
        {
            Destroy(extra);
        }
        mirrorExtras.Clear();
        geniusIndex = (int)character;
        gameController = GameController.Instance;
        // The preloaded own-genius sprites are used only when this character is the player's own,
        // the loader reports its sprites as present, and the player's index is not -1. Otherwise
        // sprites come from the asset folder.
        if(geniusIndex == gameController.MyPlayerContext.GeniusIndex && MyGeniusSpritesLoader.CheckMyGeniusSprites() && gameController.MyPlayerContext.GeniusIndex != -1)
        {
            body.GetComponent<Image>().sprite = MyGeniusSpritesLoader.body;
            head.GetComponent<Image>().sprite = MyGeniusSpritesLoader.head;
            leftHand.GetComponent<Image>().sprite = MyGeniusSpritesLoader.leftHand;
            rightHand.GetComponent<Image>().sprite = MyGeniusSpritesLoader.rightHand;
            legs.GetComponent<Image>().sprite = MyGeniusSpritesLoader.legs;
            Sprite[] eyesSet = MyGeniusSpritesLoader.eyesArray;
            eyes.GetComponent<Eyes>().SetEyes(eyesSet, isFightSession);
            // These characters have no mouth, as in the loaded-asset branch.
            if(character == Character.Victoria || character == Character.Hepburn || character == Character.Curie || character == Character.Earhart || character == Character.Serena || character == Character.Vinci)
            {
                mouth.SetActive(false);
            }
            else
            {
                Sprite[] lipsSet = MyGeniusSpritesLoader.lipsArray;
                mouth.GetComponent<Lips>().SetLips(lipsSet, geniusIndex);
                mouth.SetActive(true);
            }
        }
        else
        {
            // For example, a Character with value 3 reads from the folder "char3".
            string charFolder = String.Format("char{0}", geniusIndex);
            body.GetComponent<Image>().sprite = AssetsLoader.Instance.LoadAsset(charFolder, "skill8-item0level0");
            head.GetComponent<Image>().sprite = AssetsLoader.Instance.LoadAsset(charFolder, "skill8-item1level0");
            leftHand.GetComponent<Image>().sprite = AssetsLoader.Instance.LoadAsset(charFolder, "skill8-item2level0");
            rightHand.GetComponent<Image>().sprite = AssetsLoader.Instance.LoadAsset(charFolder, "skill8-item3level0");
            legs.GetComponent<Image>().sprite = AssetsLoader.Instance.LoadAsset(charFolder, "skill8-item5level0");

            // Four eye frames here, and five lip frames below, are loaded by fixed keys and handed
            // to Eyes and Lips as arrays.
            Sprite[] neededEyes = new Sprite[4];
            neededEyes[0] = AssetsLoader.Instance.LoadAsset(charFolder, "eyes-eyes_closed");
            neededEyes[1] = AssetsLoader.Instance.LoadAsset(charFolder, "eyes-eyes_half-closed");
            neededEyes[2] = AssetsLoader.Instance.LoadAsset(charFolder, "eyes-eyes_open");
            neededEyes[3] = AssetsLoader.Instance.LoadAsset(charFolder, "eyes-eyes_turned");
            eyes.GetComponent<Eyes>().SetEyes(neededEyes, isFightSession);
    
            if(character == Character.Victoria || character == Character.Hepburn || character == Character.Curie || character == Character.Earhart || character == Character.Serena || character == Character.Vinci)
            {
                mouth.SetActive(false);
            }
            else
            {
                Sprite[] neededLips = new Sprite[5];
                neededLips[0] = AssetsLoader.Instance.LoadAsset(charFolder, "mouth-lips_0");
                neededLips[1] = AssetsLoader.Instance.LoadAsset(charFolder, "mouth-lips_a");
                neededLips[2] = AssetsLoader.Instance.LoadAsset(charFolder, "mouth-lips_s");
                neededLips[3] = AssetsLoader.Instance.LoadAsset(charFolder, "mouth-lips_y");
                neededLips[4] = AssetsLoader.Instance.LoadAsset(charFolder, "mouth-lips_z");
                mouth.GetComponent<Lips>().SetLips(neededLips, geniusIndex);
                mouth.SetActive(true);
            }
        }

        // This snapshot is taken after either branch, so eyesSprite and mouthSprite hold whatever
        // SetEyes and SetLips left on those images.
        legsSprite = legs.GetComponent<Image>().sprite;
        bodySprite = body.GetComponent<Image>().sprite;
        rightHandSprite = rightHand.GetComponent<Image>().sprite;
        leftHandSprite = leftHand.GetComponent<Image>().sprite;
        eyesSprite = eyes.GetComponent<Image>().sprite;
        mouthSprite = mouth.GetComponent<Image>().sprite;
        headSprite = head.GetComponent<Image>().sprite;
        // Runs before any items are equipped, so the layer order and the breathing trigger depend
        // only on the character.
        SetLayersAndIdleAnimation(character);

        // With null parts no items are equipped. Mirror extras are added only when parts is given
        // and the genius stands on the right side.
        if(parts != null)
        {
            EquipParts(parts);
            if(isRightSideGenius)
            {
                this.SetMirrorParts();
            }
        }
    }
    private void EquipParts(string[] parts)
    {
        foreach(string itemInfo in parts)
        {
            // Each string is parsed through a temporary prefab instance. Strings that SetItem
            // rejects are skipped. The instance is destroyed, while the accepted InventoryItem
            // reference stays in equippedItems.
            GameObject go = Instantiate(inventoryItemPrefab);
            if(go.GetComponent<InventoryItem>().SetItem(itemInfo, geniusIndex))
            {
                equippedItems.Add(go.GetComponent<InventoryItem>());
            }
            Destroy(go);
        }
        // The redraw starts from the base sprites so that parts from an earlier call do not
        // linger.
        this.SetDefaultParts();
        this.SetEquippedParts();
    }
    private void SetLayersAndIdleAnimation(Character character)
    {
        // For these three characters, SetAsFirstSibling draws the legs behind every other sibling
        // in the UI hierarchy. For the rest, index 1 puts the legs just above the first child.
        if(character == Character.Victoria || character == Character.Hepburn || character == Character.Curie)
        {
            legs.transform.SetAsFirstSibling();
        }
        else
        {
            legs.transform.SetSiblingIndex(1);
        }

        // The soft breathing trigger is set for five characters and reset for the others, so a
        // reused Animator does not keep a stale trigger.
        if(character == Character.Victoria || character == Character.Hepburn || character == Character.Curie || character == Character.Earhart || character == Character.Serena)
        {
            animator.SetTrigger("NeedSoftBreathe");
        }
        else
        {
            animator.ResetTrigger("NeedSoftBreathe");
        }
    }
    public void Talk()
    {
        // SetGenius deactivates the mouth for mouthless characters, so Talk does nothing for them.
        if(mouth.activeSelf)
        {
            mouth.GetComponent<Lips>().Talk();
        }
    }
    public void TryPart(GameObject part)
    {
        Analytics.CustomEvent("ShopItemsTry");
        InventoryItem inventoryItem = part.GetComponent<InventoryItem>();

        // The try list is updated first, then the whole figure is redrawn in layer order so that
        // try-ons appear over equipped items.
        CheckTryPart(inventoryItem);
        this.SetDefaultParts();
        this.SetEquippedParts();
        this.SetTryParts();
    }
    /// <summary>
    /// Toggles one try-on. If an item with the same Name is already in tryItems, it is removed and
    /// nothing is added. Otherwise a hand item removes any two-handed try-on, a two-handed item
    /// removes both single-hand try-ons, any try-on on the same BodyPart is removed, and the new
    /// item is appended. Example: tryItems holds a LeftHand item; trying a TwoHanded item leaves
    /// only the TwoHanded one. RemoveAt(i--) keeps the loop from skipping the element that slides
    /// into slot i.
    /// </summary>
    private void CheckTryPart(InventoryItem itemToTry)
    {
        for(int i = 0; i < tryItems.Count; i++)
        {
            if(tryItems[i].ItemData.Name == itemToTry.ItemData.Name)
            {
                tryItems.RemoveAt(i);
                return;
            }
        }
        switch(itemToTry.ItemData.BodyPart)
        {
            case BodyPart.LeftHand:
            case BodyPart.RightHand:
                for(int i = 0; i < tryItems.Count; i++)
                {
                    if(tryItems[i].ItemData.BodyPart == BodyPart.TwoHanded)
                    {
                        tryItems.RemoveAt(i--);
                    }
                }
                break;
            case BodyPart.TwoHanded:
                for(int i = 0; i < tryItems.Count; i++)
                {
                    if(tryItems[i].ItemData.BodyPart == BodyPart.LeftHand || tryItems[i].ItemData.BodyPart == BodyPart.RightHand)
                    {
                        tryItems.RemoveAt(i--);
                    }
                }
                break;
        }
        for(int i = 0; i < tryItems.Count; i++)
        {
            if(tryItems[i].ItemData.BodyPart == itemToTry.ItemData.BodyPart)
            {
                tryItems.RemoveAt(i--);
            }
        }

        tryItems.Add(itemToTry);
    }

    private void SetDefaultParts()
    {
        // Shows the separate hands and hides bothHands, so a two-handed item drawn earlier
        // disappears unless the lists draw it again.
        this.ActivateEachHand();
        head.GetComponent<Image>().sprite = headSprite;
        leftHand.GetComponent<Image>().sprite = leftHandSprite;
        rightHand.GetComponent<Image>().sprite = rightHandSprite;
        legs.GetComponent<Image>().sprite = legsSprite;
    }

    private void SetEquippedParts()
    {
        this.SetSomeParts(equippedItems);
    }

    private void SetTryParts()
    {
        this.SetSomeParts(tryItems);
    }

    private void SetMirrorParts()
    {
        // Handles each equipped item that has a mirror sprite. One combination (Skill 5,
        // RightHand, Level 5) swaps the right-hand sprite itself. Every other item gets an extra
        // image parented under its part, tracked in mirrorExtras so the next SetGenius destroys
        // it.
        foreach(InventoryItem ii in equippedItems)
        {
            if(ii.HasMirrorSprite)
            {
                if(ii.ItemData.Skill == 5 && ii.ItemData.BodyPart == BodyPart.RightHand && ii.ItemData.Level == 5)
                {
                    rightHand.GetComponent<Image>().sprite = ii.MirrorSprite;
                }
                else
                {
                    GameObject go = null;
                    switch(ii.ItemData.BodyPart)
                    {
                        case BodyPart.Head:
                            go = head;
                            break;
                        case BodyPart.LeftHand:
                            go = leftHand;
                            break;
                        case BodyPart.RightHand:
                            go = rightHand;
                            break;
                        case BodyPart.TwoHanded:
                            go = bothHands;
                            break;
                        case BodyPart.Legs:
                            go = legs;
                            break;
                    }
                    Sprite mirrorSprite = ii.MirrorSprite;
                    if(mirrorSprite != null)
                    {
                        GameObject extra = Instantiate(extraGeniusPartPrefab, go.transform);
                        extra.GetComponent<Image>().sprite = mirrorSprite;
                        mirrorExtras.Add(extra);
                    }
                }
            }
        }
    }
    private void SetSomeParts(List<InventoryItem> items)
    {
        // Items are drawn in list order, so the last item for a slot wins. A single-hand item
        // reactivates the separate hands and hides bothHands; a two-handed item does the opposite.
        foreach(InventoryItem info in items)
        {
            Sprite sprite = info.Sprite;
            switch(info.ItemData.BodyPart)
            {
                case BodyPart.Head:
                    head.GetComponent<Image>().sprite = sprite;
                    break;
                case BodyPart.LeftHand:
                    ActivateEachHand();
                    leftHand.GetComponent<Image>().sprite = sprite;
                    break;
                case BodyPart.RightHand:
                    ActivateEachHand();
                    rightHand.GetComponent<Image>().sprite = sprite;
                    break;
                case BodyPart.TwoHanded:
                    ActivateBothHands();
                    bothHands.GetComponent<Image>().sprite = sprite;
                    break;
                case BodyPart.Legs:
                    legs.GetComponent<Image>().sprite = sprite;
                    break;
            }
        }
    }

    private void ActivateEachHand()
    {
        rightHand.SetActive(true);
        leftHand.SetActive(true);
        bothHands.SetActive(false);
    }
    private void ActivateBothHands()
    {
        rightHand.SetActive(false);
        leftHand.SetActive(false);
        bothHands.SetActive(true);
    }

    /// <summary>
    /// Copies the first ExploredSkillsSum entries of PlayerSkills, then adds each worn item's Value
    /// at the index given by its Skill. Example: PlayerSkills [3,1] plus one item with Skill 1 and
    /// Value 2 returns [3,3]. Each item's Skill must be below ExploredSkillsSum. gameController is
    /// set only once SetGenius has run.
    /// </summary>
    public int[] GetCurrentGeniusSkills()
    {
        int size = gameController.MyPlayerContext.ExploredSkillsSum;
        int[] playerSkills = gameController.MyPlayerContext.PlayerSkills;
        
        int[] skills = new int[size];
        for(int i = 0; i < size; ++i)
        {
            skills[i] = playerSkills[i];
        }

        List<InventoryItem> wearItems = this.GetWearItems();
        foreach(InventoryItem ii in wearItems)
        {
            skills[ii.ItemData.Skill] += ii.ItemData.Value;
        }

        return skills;
    }
    private List<InventoryItem> GetWearItems()
    {
        // Merges the lists as they are displayed. Each try-on removes the equipped items it would
        // cover, using the same hand rules as CheckTryPart, and then all try-ons are appended.
        // Example: equipped Head and TwoHanded items plus a LeftHand try-on yield Head and the
        // LeftHand try-on.
        List<InventoryItem> allItems = new List<InventoryItem>();
        foreach(InventoryItem ie in equippedItems)
        {
            allItems.Add(ie);
        }
        foreach(InventoryItem it in tryItems)
        {
            switch(it.ItemData.BodyPart)
            {
                case BodyPart.LeftHand:
                case BodyPart.RightHand:
                    for(int i = 0; i < allItems.Count; i++)
                    {
                        if(allItems[i].ItemData.BodyPart == BodyPart.TwoHanded)
                        {
                            allItems.RemoveAt(i--);
                        }
                    }
                    break;
                case BodyPart.TwoHanded:
                    for(int i = 0; i < allItems.Count; i++)
                    {
                        if(allItems[i].ItemData.BodyPart == BodyPart.LeftHand || allItems[i].ItemData.BodyPart == BodyPart.RightHand)
                        {
                            allItems.RemoveAt(i--);
                        }
                    }
                    break;
            }
            for(int i = 0; i < allItems.Count; i++)
            {
                if(allItems[i].ItemData.BodyPart == it.ItemData.BodyPart)
                {
                    allItems.RemoveAt(i--);
                }
            }
            
        }
        foreach(InventoryItem iT in tryItems)
        {
            allItems.Add(iT);
        }

        return allItems;
    }


    public InventoryItem ItemToDragOff(int listIndex, BodyPart bodyPart)
    {
        // listIndex 1 selects equippedItems; any other value selects tryItems.
        List<InventoryItem> ownerList = (listIndex == 1) ? this.equippedItems : this.tryItems;

        // A two-handed item covers both hands, so a query for either hand returns it before any
        // single-hand item. Returns null when nothing in the list matches.
        if(bodyPart == BodyPart.LeftHand || bodyPart == BodyPart.RightHand)
        {
            foreach(InventoryItem ii in ownerList)
            {
                if(ii.ItemData.BodyPart == BodyPart.TwoHanded)
                {
                    return ii;
                }
            }
        }
        foreach(InventoryItem ii in ownerList)
        {
            if(ii.ItemData.BodyPart == bodyPart)
            {
                return ii;
            }
        }

        return null;
    }
    
    public void AddPart(GameObject part)
    {
        InventoryItem inventoryItem = part.GetComponent<InventoryItem>();
        // The item is appended without removing an item already on that BodyPart. Because
        // SetSomeParts draws in list order, the new item shows on top.
        this.equippedItems.Add(inventoryItem);
        this.SetDefaultParts();
        this.SetEquippedParts();
    }
    public void PutOffItem(string itemInfo)
    {
        // Every equipped item with a matching Name is removed, then the figure is redrawn from the
        // base sprites.
        for(int i = 0; i < equippedItems.Count; i++)
        {
            if(equippedItems[i].ItemData.Name  == itemInfo)
            {
                equippedItems.RemoveAt(i--);
            }
        }

        this.SetDefaultParts();
        this.SetEquippedParts();

    }


}
