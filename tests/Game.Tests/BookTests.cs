/*
 * Tests of the book window's inventory, skills, statistics and genius-change flows. The first test
 * builds its scene objects by hand and runs a single frame. The others start the game with
 * Play.Main against the in-process server, call the input handlers directly, and wait with
 * Play.Until until the server's answers show in MyPlayerContext and on screen. Cells, panels and
 * items are looked up live with Play.All and Play.Find and read through reflection by field name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The shared Game collection runs these tests one at a time, together with every other class that
/// touches the engine or the connection.
/// </summary>
[Collection("Game")]
public class BookTests : IDisposable
{
    /// <summary>
    /// Runs after every test, including the one that makes no Play. Game.Stop destroys each
    /// GameObject except the ConnectionController, so the next test finds none of these objects.
    /// </summary>
    public void Dispose() => Game.Stop();

    [Fact]
    public void AnEquippedPartIsOfferedToPutOff()
    {
        Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "CharAssetBundles", "char0"));
        // The one known item has Value 2. That value is what the put-off button must later show as
        // "+2".
        ItemsInfo.Items = new Dictionary<string, ItemData> { ["healthLegs-1"] = new ItemData { Name = "healthLegs-1", BodyPart = BodyPart.Legs, Level = 1, Value = 2 } };
        new GameObject("GameController").AddComponent<GameController>().MyPlayerContext.Equipped = new[] { "healthLegs-1" };
        new GameObject("Main Scene") { tag = "Main Scene" };
        new GameObject("LocalizationManager").AddComponent<Localization.LocalizationManager>();
        // The genius wears the same item that the player context lists as equipped.
        new GameObject("genius") { tag = "Genius" }.AddComponent<Genius>().SetGenius(new[] { "healthLegs-1" }, Character.Darwin);
        // A frame runs for the objects above before the book window and its handlers exist.
        Player.Frame();
        var book = new GameObject("Book Window");
        var input = book.AddComponent<InventoryInputHandler>();
        book.AddComponent<InventoryLogicHandler>();
        input.ChooseEquippedItem((int)BodyPart.Legs);
        // Inactive children are searched too, so the button is found even when it is hidden and
        // activeSelf is a real check.
        var putOff = Array.Find(book.GetComponentsInChildren<Transform>(true), t => t.name == "putOffButton").gameObject;
        Assert.True(putOff.activeSelf);
        Assert.Equal("+2", putOff.transform.GetChild(2).GetChild(0).GetComponent<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void AFullInventoryGrowsOnPutOffAndAnItemDroppedOnTheGeniusIsWorn()
    {
        var ada = Play.Player("Ada");
        // Eight items fill all eight starting cells, so nothing that is put off can find a free
        // cell.
        ada.Inventory = new List<string> {"strengthHead-1", "healthRightHand-1", "healthLegs-2", "strengthLegs-1", "charismaHead-1", "furyHead-1", "strengthRightHand-1", "charismaLegs-1"};
        ada.Equipped.Add("healthHead-1");
        using var play = Play.Main(ada);
        var me = GameController.Instance.MyPlayerContext;
        Play.Find<InputHandler>().ShowBook();
        // Play.All returns cells in creation order, so they are sorted by Index to make cells()[n]
        // the nth slot.
        Func<InventoryCell[]> cells = () => Play.All<InventoryCell>().OrderBy(c => c.Index).ToArray();
        Play.Until(() => cells().Length == 8 && cells()[0].transform.childCount == 1);
        var input = Play.Find<InventoryInputHandler>();
        // Every EventTrigger callback on cell 0 is fired with null event data, selecting
        // strengthHead-1 as a press would.
        cells()[0].GetComponent<UnityEngine.EventSystems.EventTrigger>().triggers.ForEach(t => t.callback.Invoke(null));
        input.PutOn();
        // The swap equips strengthHead-1 and puts healthHead-1 back into cell 0, so eight items
        // still sit in eight cells.
        Play.Until(() => me.Equipped.Contains("strengthHead-1") && cells()[0].transform.childCount == 1);
        // The head put off finds no free cell: the server adds a column, and the grid grows once.
        input.ChooseEquippedItem((int)BodyPart.Head);
        input.PutOff();
        // The added column makes 8 cells into 10, and the item that was put off lands in cell 8,
        // the first new one.
        Play.Until(() => me.Inventory.Length == 10 && cells().Length == 10 && cells()[8].transform.childCount == 1);
        Play.Find<BookInputHandler>().SkillsTab();
        Play.Find<BookInputHandler>().InventoryTab();
        // Leaving the tab and coming back rebuilds the grid, and it must keep the grown size and
        // the item's place.
        Play.Until(() => cells().Length == 10 && cells()[8].transform.childCount == 1);
        // Nine of the ten cells hold an item: the eight original slots plus the item put off into
        // cell 8.
        Assert.Equal(9, Play.All<InventoryItem>().Count(item => item.transform.parent?.GetComponent<InventoryCell>() != null));

        var hand = cells()[1].transform.GetChild(0).GetComponent<InventoryItem>();
        var dropArea = Play.Field<GameObject>(Play.Find<InventoryLogicHandler>(), "_geniusDropArea");
        // A tap at the drop area's position comes before the drag starts.
        Input.Tap(dropArea.transform.position);
        hand.OnBeginDrag(null);
        hand.OnDrag(null);
        // The drop and the end of the drag run inside a frame's Update, as a pointer's events
        // would.
        new GameObject("eventSystem").AddComponent<EventSystemUpdate>().Act = () =>
        {
            dropArea.GetComponent<DropHandler>().OnDrop(null);
            hand.OnEndDrag(null);
        };
        // Wearing the item leaves an empty string in inventory slot 1, not a shorter list.
        Play.Until(() => me.Equipped.Contains("healthRightHand-1") && me.Inventory[1] == "");
        Assert.Equal(0, cells()[1].transform.childCount);
    }

    /// <summary>The event system's part: the pointer's events come in a frame's Update, so what they destroy goes at that frame's end.</summary>
    private class EventSystemUpdate : MonoBehaviour
    {
        /// <summary>
        /// Runs once in the next Update; setting it to null afterwards keeps the drop from
        /// repeating every frame.
        /// </summary>
        public Action Act;

        private void Update()
        {
            Act?.Invoke();
            Act = null;
        }
    }

    [Fact]
    public void SkillsAreRaisedExploredAndReset()
    {
        var ada = Play.Player("Ada");
        // At level 5 the test expects 5 free skill points. Spending one leaves 4, and a reset
        // restores 5.
        ada.Level = 5;
        using var play = Play.Main(ada);
        var me = GameController.Instance.MyPlayerContext;
        Play.Find<InputHandler>().ShowBook();
        Play.Find<BookInputHandler>().SkillsTab();
        Play.Until(() => Play.All<SkillPanel>().Count == 8);
        // Panels are sorted by GetIndex, so panels[n] is skill n whatever their creation order.
        var panels = Play.All<SkillPanel>().OrderBy(p => p.GetIndex()).ToArray();
        panels[1].Plus();
        panels[1].Confirm();
        Play.Until(() => me.PlayerSkills[1] == 1 && me.AvailableSkills == 4);
        // One point fills the bar to 0.1, compared to 3 decimal places.
        Assert.Equal(0.1f, Play.Field<GameObject>(panels[1], "progressBar").transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().fillAmount, 3);

        Assert.True(Play.Field<GameObject>(panels[4], "exploreButton").activeSelf);
        panels[4].Explore();
        Play.Until(() => me.PlayerSkillsExplored[4] == 1 && Play.Text<MainSceneController>("playerGems") == me.Gems.ToString());
        // The test takes the player's starting gems to be 100, minus the ExploreFury price.
        Assert.Equal(100 - AdditionalNumbersInfo.AdditionalPrices.ExploreFury, me.Gems);

        Play.Find<SkillsInputHandler>().ResetSkills();
        // Play.Dialog waits until the dialog has fully scaled in, so this press is not lost in its
        // animation.
        Play.Dialog().FirstButtonClickHandler();
        Play.Until(() => me.PlayerSkills.Sum() == 0 && me.AvailableSkills == 5);
        Assert.True(me.ResetSkillsUsed);
    }

    [Fact]
    public void StatisticsShowTheWinsAndLosses()
    {
        var ada = Play.Player("Ada");
        ada.Wins = 7;
        ada.Losses = 3;
        ada.WinStreak = 4;
        using var play = Play.Main(ada);
        Play.Find<InputHandler>().ShowBook();
        Play.Find<BookInputHandler>().StatisticsTab();
        Play.Until(() => Play.Text<StatisticsLogicHandler>("wins") == "7");
        // The best series shows WinStreak (4), not Wins (7).
        Assert.Equal("4", Play.Text<StatisticsLogicHandler>("bestSeries"));
        Play.Find<StaticticsInputHandler>().StatisticsLosses();
        Play.Until(() => Play.Text<StatisticsLogicHandler>("losses") == "3");
        // The statistics tab mirrors the header; the skills tab shows its own header the normal way round.
        var header = Play.Field<GameObject>(Play.Find<BookController>(), "header");
        // While the statistics tab is shown, the header's x scale is -1.
        Assert.Equal(-1, header.transform.localScale.x);
        Play.Find<BookInputHandler>().SkillsTab();
        Assert.Equal(1, header.transform.localScale.x);
    }

    [Fact]
    public void TheCharacterIsChangedThroughCategoriesAndSelection()
    {
        var ada = Play.Player("Ada");
        ada.Level = 3;
        using var play = Play.Main(ada);
        var me = GameController.Instance.MyPlayerContext;
        Play.Find<InputHandler>().ShowBook();
        Play.Find<InventoryInputHandler>().ChangeGenius();
        Play.Dialog().FirstButtonClickHandler();
        // Pressing the dialog's first button confirms the change and leads to the Category Menu
        // scene.
        Play.Until(() => Play.Scene == "Category Menu" && Play.Find<CategoryMenuController>() != null);
        foreach (var category in new[] {Category.Science, Category.Sport, Category.Art})
            Play.Find<CategoryMenuController>().OnCategoryClicked(category);
        Play.Find<CategoryMenuController>().OnConfirmButtonClicked();
        Play.Until(() => Play.Scene == "Character Selection" && Play.Find<CharacterSelectionSceneController>() != null);
        Play.Find<CharacterSelectionSceneController>().OnFemaleGeniusSelected();
        // The genius is the female one of Science, the first of the three categories chosen.
        Play.Until(() => Play.Scene == "Main Scene" && me.GeniusIndex == (int)GeniusesInfo.GetFemaleByCategory(Category.Science));
        // The categories are stored in lower case, in the order they were clicked.
        Assert.Equal(new[] {"science", "sport", "art"}, me.Categories);
        Assert.True(me.ResetCharUsed);
    }
}
