using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class BookTests : IDisposable
{
    public void Dispose() => Game.Stop();

    [Fact]
    public void AnEquippedPartIsOfferedToPutOff()
    {
        Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "CharAssetBundles", "char0"));
        ItemsInfo.Items = new Dictionary<string, ItemData> { ["healthLegs-1"] = new ItemData { Name = "healthLegs-1", BodyPart = BodyPart.Legs, Level = 1, Value = 2 } };
        new GameObject("GameController").AddComponent<GameController>().MyPlayerContext.Equipped = new[] { "healthLegs-1" };
        new GameObject("Main Scene") { tag = "Main Scene" };
        new GameObject("LocalizationManager").AddComponent<Localization.LocalizationManager>();
        new GameObject("genius") { tag = "Genius" }.AddComponent<Genius>().SetGenius(new[] { "healthLegs-1" }, Character.Darwin);
        Player.Frame();
        var book = new GameObject("Book Window");
        var input = book.AddComponent<InventoryInputHandler>();
        book.AddComponent<InventoryLogicHandler>();
        input.ChooseEquippedItem((int)BodyPart.Legs);
        var putOff = Array.Find(book.GetComponentsInChildren<Transform>(true), t => t.name == "putOffButton").gameObject;
        Assert.True(putOff.activeSelf);
        Assert.Equal("+2", putOff.transform.GetChild(2).GetChild(0).GetComponent<UnityEngine.UI.Text>().text);
    }
}
