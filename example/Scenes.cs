// The scene table and the prefab table: for each scene and Resources prefab its objects with their tags and components, a
// stand-in for the scene files, which are not written. Serialized fields get what the engine stand-in finds or blank placeholders.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Register fills Player.Scenes and Player.Prefabs with builder lambdas keyed by scene name or
/// prefab path; no object is made until a builder runs, so Register must be called before the first
/// scene load.
/// </summary>
static class Scenes
{
    /// <summary>
    /// Component classes are looked up here first by name, either plain ("MusicManager") or full
    /// ("Localization.LocalizationManager").
    /// </summary>
    static readonly Assembly game = Assembly.Load("Game");
    /// <summary>
    /// HashSet.Add returns false for a name it already holds, so each unknown component is printed
    /// once per run, with the object it was first asked for.
    /// </summary>
    static readonly HashSet<string> missing = new HashSet<string>();

    public static void Register()
    {
        // Written out instead of going through Scene, so this scene gets no camera, UI canvas or
        // controller, only its manager objects.
        Player.Scenes["Start"] = () =>
        {
            Add("LocalizationManager", null, "Localization.LocalizationManager");
            Add("MusicManager", null, "MusicManager");
            Add("InteractionBlocker", null, "InteractionBlocker");
            Add("LevelChanger", null, "LevelChanger");
            // The blocker's panel is made, disabled, and then set into _screenshotPanel; the
            // spinner child under it starts inactive.
            var blocker = Add("ReconnectingBlocker", null, "ReconnectingBlocker");
            var panel = Add(blocker, "screenshotPanel", null, "UnityEngine.UI.Image").GetComponent<UnityEngine.UI.Image>();
            panel.enabled = false;
            Set(blocker, "_screenshotPanel", panel);
            Add(blocker, "loadingIndicator", null, "LoadingIndicator", "UnityEngine.Animator").SetActive(false);
            Add("UIObjectsScaler", null, "UIObjectsScaler");
            Add("BWF", "BWF", "Crosstales.BWF.Manager.BadWordManager");
            Add("GameController", null, "GameController");
        };
        Scene("Logo", "LogoSceneController");
        Scene("Loading", "LoadingSceneController", () =>
        {
            Add("downloader", "Downloader", "SimpleZipDownloader");
            // The bar is hidden only after its "value" child is added; Show skips an inactive
            // object together with everything under it.
            var bar = Add(Canvas(), "assetsProgressBar", null);
            Add(bar, "value", null, "UnityEngine.UI.Image");
            bar.SetActive(false);
        });
        Scene("Login", "LoginSceneController", () =>
        {
            // The scene's own spinner, hidden until a restore shows it.
            var indicator = Add(Canvas(), "loadingIndicator", null, "LoadingIndicator", "UnityEngine.Animator");
            indicator.SetActive(false);
            // Scene names the controller object by lower-casing the controller's first letter, so
            // "LoginSceneController" becomes "loginSceneController"; Last takes the newest object
            // with that name.
            Set(GameObject.all.Last(g => g.name == "loginSceneController"), "_loadingIndicator", indicator.GetComponent(game.GetType("LoadingIndicator")));
        });
        Scene("Category Menu", "CategoryMenuController");
        Scene("Character Selection", "CharacterSelectionSceneController");
        Scene("Player Name", "PlayerNameSceneController");
        Scene("Main Scene", "MainSceneController", () =>
        {
            Add("inputHandler", "Input Handler", "InputHandler");
            Add("adsController", "Ads Controller", "AdsController");
            Add("rewardsController", null, "RewardsController");
            // The cloud that brings a fight's or a study's rewards in, with its animation speeds.
            var cloud = Add(Canvas(), "rewardsCloud", null, "RewardsCloud");
            // Each of the four speed fields gets 2 on every component of the cloud that declares
            // it.
            foreach (var speed in new[] { "_rewardInAnimationSpeed", "_rewardInSlowAnimationSpeed", "_rewardOutAnimationSpeed", "_countBonusAnimationSpeed" })
                Set(cloud, speed, 2f);
            Add("championshipBanner", null, "ChampionshipBanner");
            Add(Canvas(), "backgroundObject", "Background", "UnityEngine.UI.Image", "GeographyObjectsManager", "ArtObjectsManager");
            Add(Canvas(), "iphoneXGeniusHolder", "IphoneX Genius Holder");
            Add(Canvas(), "genius", "Genius", "Genius");
            Add(Canvas(), "placeForWindows", null);
            var infoPlace = Add(Canvas(), "playerInfoPlace", "Player Info Place");
            Add(infoPlace, "playerInfoBackPanel", null).SetActive(false);
            Add(infoPlace, "playerInfoWindow", null, "PlayerInfoController").SetActive(false);
            Add(Canvas(), "backPanel", "Back Panel").SetActive(false);
            // Found by the tag passed as controllerTag to this Scene call, so this is the
            // controller object; rest runs after that object exists.
            var main = GameObject.FindGameObjectWithTag("Main Scene");
            Set(main, "gemsSpeedOnAchievement", 2f);
            // The main screen's gem text and the level text on the book place: the cloud counts them up.
            var gems = Add(Canvas(), "playerGems", null, "TMPro.TextMeshProUGUI").GetComponent<TMPro.TextMeshProUGUI>();
            var bookPlace = Add(Canvas(), "bookPlace", null);
            var level = Add(bookPlace, "playerLevel", null, "TMPro.TextMeshProUGUI").GetComponent<TMPro.TextMeshProUGUI>();
            Set(main, "playerGems", gems);
            Set(main, "playerLevel", level);
            Set(cloud, "totalGems", gems);
            Set(cloud, "bookPlace", bookPlace.transform);
            // The exp book: its mask, its picture and its button (child 2), with the fill's numbers.
            var book = Add(Canvas(), "bookSlot", null, "BookSlot");
            // Add gives every object a RectTransform, and that is what the mask field receives.
            Set(book, "_bookExpMask", Add(book, "bookExpMask", null).GetComponent<RectTransform>());
            Add(book, "bookImage", null, "UnityEngine.UI.Image");
            Add(book, "bookButton", null, "UnityEngine.UI.Button", "BubbleButton");
            Set(book, "_maskMaxYSize", 300f);
            Set(book, "_animationSpeed", 0.5f);
            // The ad bonus button, hidden until AdsController finds an ad ready.
            var bonusButton = Add(Canvas(), "bonusButton", null, "UnityEngine.CanvasGroup", "UnityEngine.UI.Button");
            // It is hidden before its RectTransform and the object itself are handed to the two
            // fields that use them.
            bonusButton.SetActive(false);
            Set(main, "bonusButton", bonusButton.GetComponent<RectTransform>());
            // The same button goes to MainSceneController as a RectTransform and to
            // BonusController as a GameObject, to match each field's type; FieldInfo.SetValue
            // throws ArgumentException on a mismatch.
            Set(Add("bonusController", null, "BonusController"), "bonusButton", bonusButton);
        }, "Main Scene");
        Scene("Shop", "ShopSceneController", () =>
        {
            Add("shopInputHandler", "Shop Input Handler", "ShopInputHandler");
            var inventory = Add("inventoryMenu", "Shop Inventory Controller", "ShopInventoryController");
            // Makes skillButtons[0] to skillButtons[7] under the inventory, each with a Button;
            // each then gets a Text child.
            var skillButtons = Blanks<UnityEngine.UI.Button>(inventory, "skillButtons", 8);
            foreach (var button in skillButtons) Add(button.gameObject, "text", null, "UnityEngine.UI.Text");
            Set(inventory, "skillButtons", skillButtons);
            inventory.SetActive(false);
            var gems = Add("gemsMenu", null, "ShopGemsController");
            Set(gems, "prices", Blanks<UnityEngine.UI.Text>(gems, "prices", 5));
            gems.SetActive(false);
            Add("energyMenu", null, "ShopEnergyController").SetActive(false);
            Add(Canvas(), "confirmButtonBackPanel", "Confirm Button Back Panel");
            // This tag is the controllerTag given to this Scene call, so the lookup finds the shop
            // controller.
            Set(GameObject.FindGameObjectWithTag("Shop Scene Controller"), "gemsSpeed", 0.5f);
        }, "Shop Scene Controller");
        Scene("Fight", "FightSceneController", () =>
        {
            var countdown = Add("countdown", null, "Countdown", "UnityEngine.CanvasGroup");
            foreach (var speed in new[] { "_turnAlphaSpeed", "_turnMoveSpeed", "_categoriesAnimationSpeed" }) Set(countdown, speed, 2f);
            // Made with a Button each, then mapped to their objects, because the field holds
            // GameObjects; Blanks<GameObject> would add no Button.
            Set(countdown, "_categoryButtons", Blanks<UnityEngine.UI.Button>(countdown, "_categoryButtons", 5).Select(b => b.gameObject).ToArray());
        }, "Fight Scene Controller");
        Scene("Map", "MapPlayersController", () =>
        {
            Add("map", null, "MapInfo");
            // The camera made by Scene is found by its tag, and CameraLikeGoogle is added to it
            // only after the rest of the scene exists.
            GameObject.FindGameObjectWithTag("MainCamera").AddComponent(game.GetType("CameraLikeGoogle"));
            // The pointer and dash prefabs that CameraLikeGoogle copies, with blank art in their sprite renderers.
            var pointer = Add("answerPointer", null, "Pointer", "UnityEngine.SpriteRenderer");
            var icon = pointer.GetComponent<SpriteRenderer>();
            icon.sprite = Resources.Load<Sprite>("answerPointer");
            Set(pointer, "_spriteRenderer", icon);
            Add("dash", null, "UnityEngine.SpriteRenderer").GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("dash");
        });
        Scene("Credits", "TextMover");

        Player.Prefabs["DialogBox"] = () =>
        {
            var box = Add("DialogBox", null, "DialogBox");
            foreach (var button in new[] { "firstButton", "secondButton", "closeButton" })
            {
                var go = Add(box, button, null, "UnityEngine.UI.Button", "TMPro.TextMeshProUGUI");
                // The listener's method name comes from the button's name with its first letter
                // upper-cased: "firstButton" gives "FirstButtonClickHandler".
                go.GetComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(box.GetComponent(game.GetType("DialogBox")), char.ToUpperInvariant(button[0]) + button.Substring(1) + "ClickHandler");
                // The first and second buttons stay active, and the close button starts inactive.
                go.SetActive(button != "closeButton");
            }
            return box;
        };
        // Prefab makes only the root object, named after the path, with the listed components.
        Prefab("Quick Notification", "QuickNotificationManager");
        Player.Prefabs["Cups Window"] = () =>
        {
            var cups = Add("Cups Window", null, "UnityEngine.CanvasGroup", "CupsLogicHandler", "CupsInputHandler");
            Set(cups, "findField", Add(cups, "findField", null, "UnityEngine.UI.InputField").GetComponent<UnityEngine.UI.InputField>());
            // The top tab's content and the social tab's; the top one is open.
            var tabs = new[] { Add(cups, "tabContents", null), Add(cups, "tabContents", null) };
            tabs[1].SetActive(false);
            Set(cups, "tabContents", tabs);
            return cups;
        };
        Prefab("Settings Window", "SettingsInputHandler");
        Player.Prefabs["Achievements Window"] = () =>
        {
            var window = Add("Achievements Window", null, "AchievementsController", "AchievementsInputHandler");
            // The reward button is a child of the cell, which is a child of the window, and the
            // button starts inactive.
            Add(Add(window, "_achievementCell", null, "AchievementCell"), "_getRewardButton", null, "UnityEngine.UI.Button").SetActive(false);
            return window;
        };
        Player.Prefabs["Study Window"] = () =>
        {
            var window = Add("Study Window", null, "StudyWindowController");
            // Resources.Load runs only when the window is built, after Register has filled the
            // whole table, so the "Study Scroll" entry below is there already.
            Set(window, "_scrollPrefab", Resources.Load<GameObject>("Study Scroll").GetComponent(game.GetType("StudyScroll")));
            return window;
        };
        Player.Prefabs["Study Scroll"] = () =>
        {
            var scroll = Add("Study Scroll", null, "StudyScroll");
            Set(scroll, "_fadeSpeed", 2f);
            Set(scroll, "_countSpeed", 2f);
            return scroll;
        };
        Player.Prefabs["Book Window"] = () =>
        {
            var book = Add("Book Window", null, "UnityEngine.CanvasGroup", "TheBook", "BookController", "BookInputHandler", "SkillsLogicHandler", "SkillsInputHandler",
                "InventoryLogicHandler", "InventoryInputHandler", "StatisticsLogicHandler", "StaticticsInputHandler");
            Set(book, "_inventoryCellPrefab", Resources.Load<GameObject>("Inventory Cell"));
            // Blanks of GameObject get no component, only their RectTransform; all three tabs
            // start inactive.
            var tabs = Blanks<GameObject>(book, "tabContents", 3);
            foreach (var tab in tabs) tab.SetActive(false);
            Set(book, "tabContents", tabs);
            // Eight keys, "skillName0" to "skillName7"; the description keys follow the same
            // pattern.
            Set(book, "skillNameKeys", Enumerable.Range(0, 8).Select(i => "skillName" + i).ToArray());
            Set(book, "skillDescriptionKeys", Enumerable.Range(0, 8).Select(i => "skillDescription" + i).ToArray());
            Set(book, "pies", Blanks<UnityEngine.UI.Image>(book, "pies", 5).Select(pie => pie.gameObject).ToArray());
            Set(book, "_pieAnimationSpeed", 2f);
            // The badge with the count of skill points to spend, one for the book's cover and its skills tab.
            var badge = Add(book, "availableSkills", null);
            // The badge and its count text start inactive and are then handed to the
            // availableSkills field.
            Add(badge, "count", null, "UnityEngine.UI.Text");
            badge.SetActive(false);
            Set(book, "availableSkills", badge);
            return book;
        };
        // With no Button on it, the cell's EventTrigger is what the press command fires, through
        // its PointerClick entries.
        Player.Prefabs["Inventory Cell"] = () => Add("Inventory Cell", "Inventory Cell", "InventoryCell", "UnityEngine.EventSystems.EventTrigger", "UnityEngine.UI.Image");
    }

    /// <summary>A scene: the camera, the canvas that dialogs go on, the controller on a root object, then the rest.</summary>
    static void Scene(string name, string controller, System.Action rest = null, string controllerTag = null) => Player.Scenes[name] = () =>
    {
        // The camera's "MainCamera" tag and the canvas's "UI Canvas" tag are how the Map builder
        // and Canvas() find these objects later.
        Add("Main Camera", "MainCamera", "UnityEngine.Camera");
        Add("uiCanvas", "UI Canvas", "UnityEngine.Canvas", "UnityEngine.UI.CanvasScaler");
        // For example "MainSceneController" becomes an object named "mainSceneController", tagged
        // with controllerTag or, when that is null, "Untagged".
        Add(char.ToLowerInvariant(controller[0]) + controller.Substring(1), controllerTag, controller);
        // Runs last so the scene's extra objects can find the camera, the canvas and the
        // controller.
        rest?.Invoke();
    };

    static void Prefab(string path, params string[] components) => Player.Prefabs[path] = () => Add(path, null, components);

    /// <summary>A value that the scene file gives a serialized field, on each of the object's components that has the field.</summary>
    static void Set(GameObject go, string field, object value)
    {
        // A component without a field of that name is skipped; GetField with NonPublic does not
        // return private fields declared on a base class.
        foreach (var c in go.components)
            c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(c, value);
    }

    /// <summary>So many blank objects (with that component) under the object, for an array field whose length the code reads.</summary>
    static T[] Blanks<T>(GameObject go, string field, int count) where T : Object =>
        Enumerable.Range(0, count).Select(i => Add(go, field + "[" + i + "]", null, typeof(T) == typeof(GameObject) ? new string[0] : new[] { typeof(T).FullName }))
            .Select(g => g as T ?? g.GetComponent(typeof(T)) as T).ToArray();

    /// <summary>
    /// Only scenes built through Scene have an object with this tag, and this returns the first one
    /// found.
    /// </summary>
    static GameObject Canvas() => GameObject.FindGameObjectWithTag("UI Canvas");

    static GameObject Add(GameObject parent, string name, string tag, params string[] components)
    {
        var go = Add(name, tag, components);
        // The object is made at the root and then moved; false keeps its local values.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>An object with a RectTransform and the components named (the game's, or the engine's by full name); a class
    /// that the game does not have yet is left out and named once.</summary>
    static GameObject Add(string name, string tag, params string[] components)
    {
        // A null tag becomes "Untagged".
        var go = new GameObject(name) { tag = tag ?? "Untagged" };
        go.AddComponent<RectTransform>();
        foreach (var component in components)
        {
            // The game's assembly is searched first, then the engine's assembly, so engine types
            // need their full names, such as "UnityEngine.UI.Image".
            var type = game.GetType(component) ?? typeof(GameObject).Assembly.GetType(component);
            if (type != null) go.AddComponent(type);
            else if (missing.Add(component)) System.Console.WriteLine("missing: " + component + " (" + name + ")");
        }
        return go;
    }
}
