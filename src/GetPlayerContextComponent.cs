/*
 * Fetches the player's context from the server and hands each section of the reply to the parser
 * that owns it. GetPlayerContext asks for three named sections and passes the first element of the
 * reply to PickUpContext, which GameController also calls directly for pushed updates.
 * PickUpContext dispatches each key that is present and, when withCallback is true, loads the
 * genius sprites before running the stored callback.
 */
using JSTP.Types;
using JSTP;
using UnityEngine;
using JSTP.Constants;
using System;

public class GetPlayerContextComponent
{

    /// <summary>
    /// Set on each PickUpContext call; the private handlers read it, so they work only when reached
    /// through PickUpContext.
    /// </summary>
    private GameController _gc;
    private Action _callback;

    public GetPlayerContextComponent()
    {

    }

    /// <summary>
    /// Only one callback is kept, so a second call before the reply replaces the first one's
    /// callback. An error reply offers the request again, so the callback waits for a context.
    /// </summary>
    public void GetPlayerContext(GameController gc, Action cb)
    {
        _callback = cb;
        JSArray contextList = new JSArray();
        contextList.Push(new JSString("userContext"));
        contextList.Push(new JSString("itemExp"));
        contextList.Push(new JSString("studyRewardsInfo"));
        ConnectionController.Instance.GetContext(contextList, delegate (JSArray context, JSTPError error)
        {
            if (error != null)
            {
                LoadingComponent.OfferAgain(() => GetPlayerContext(gc, cb));
                return;
            }
            PickUpContext((JSObject)context[0], gc);
        });
    }

    public void PickUpContext(JSObject contexts, GameController gc, bool withCallback = true)
    {
        _gc = gc;
        Debug.Log("CONTEXTS: " + contexts);
        // Missing keys are skipped. studyInfo and energyInfo are not requested by GetPlayerContext
        // but are still parsed whenever a reply contains them.
        if (contexts["userContext"] != null)
        {
            GetUserContextHandler((JSObject)contexts["userContext"]);
        }
        if (contexts["studyInfo"] != null)
        {
            GetStudyInfoContextHandler((JSArray)contexts["studyInfo"]);
        }
        if (contexts["itemExp"] != null)
        {
            GetItemExpContextHandler((JSArray)contexts["itemExp"]);
        }
        if (contexts["energyInfo"] != null)
        {
            GetEnergyInfoContextHandler((JSObject)contexts["energyInfo"]);
        }
        if (contexts["studyRewardsInfo"] != null)
        {
            GetStudyRewardsInfoContextHandler((JSArray)contexts["studyRewardsInfo"]);
        }
        if (withCallback)
        {
            // Uses the callback stored by the last GetPlayerContext call, with sprites for the
            // genius index just parsed from userContext.
            MyGeniusSpritesLoader.LoadMyGeniusSprites((Character)_gc.MyPlayerContext.GeniusIndex, _callback);
        }
    }

    private void GetUserContextHandler(JSObject userContext)
    {
        Debug.Log("GetUserContextHandler: " + userContext);
        _gc.MyPlayerContext.ParseMyContext(userContext);
    }

    private void GetStudyInfoContextHandler(JSArray studyInfo)
    {
        Debug.Log("GetStudyInfoContextHandler: " + studyInfo);
        _gc.StudyComponent.ParseStudyInfo(studyInfo);
    }

    private void GetEnergyInfoContextHandler(JSObject energyInfo)
    {
        Debug.Log("GetEnergyInfoContextHandler: " + energyInfo);
        _gc.EnergyComponent.ParseEnergyInfo(energyInfo);
    }

    private void GetItemExpContextHandler(JSArray itemExp)
    {
        Debug.Log("GetItemExpContextHandler: " + itemExp);
        // Each number becomes a float in the same position, for example [10, 25.5] becomes {10f,
        // 25.5f}, and the whole array replaces ItemsInfo.itemsExp.
        float[] result = new float[itemExp.Length];
        for (int i = 0; i < itemExp.Length; i++)
        {
            result[i] = (float)(JSNumber)itemExp[i];
        }
        ItemsInfo.itemsExp = result;
    }

    private void GetStudyRewardsInfoContextHandler(JSArray studyRewardsInfo)
    {
        Debug.Log("GetStudyRewardsInfoContextHandler: " + studyRewardsInfo);
        _gc.StudyComponent.ParseStudyRewards(studyRewardsInfo);
    }
}
