/*
 * Fills one draft slot in a list from saved preferences keyed by draftID and routes its button to
 * the deck builder. Setup shows either the stored draft's dungeon number and card count or an
 * empty slot, and in both cases points the button's click message at OpenBuilder on this object.
 * OpenBuilder saves the chosen draftID and then begins a scene transition toward the builder
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class draftItemController : MonoBehaviour
{
    public int draftID;
    public GameObject draftButton;
    public GameObject dungeonNameText;
    public GameObject cardText;

    public void Setup()
    {
        if (ObscuredPrefs.GetBool("hasDraft" + draftID))
        {

            int cardCount = 0;
            string deckJson = ObscuredPrefs.GetString("draftJson" + draftID);

            var data = MiniJSON.Json.Deserialize(deckJson) as Dictionary<string, object>;
            object draftsObject;
            List<object> draftsList = new List<object>();
            // A missing "draft" key leaves the list empty, so the card count stays 0.
            if (data.TryGetValue("draft", out draftsObject))
            {
                draftsList = (List<object>)draftsObject;
            }

            if (draftsList.Count > 0)
            {
                // Each pass overwrites cardCount, so the last entry's totalCards wins; that value
                // must be stored as a string because of the cast.
                foreach (Dictionary<string, object> draft in draftsList)
                {
                    cardCount = int.Parse((string)draft["totalCards"]);
                }

            }

            // Slots are shown one-based, so draftID 0 appears as dungeon 1.
            dungeonNameText.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("draft.dungeon") + " " + (draftID + 1);
            cardText.GetComponent<TMP_Text>().text = cardCount.ToString();
            draftButton.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("draft.edit");
            draftButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
            // The handler is looked up by name, so renaming OpenBuilder breaks the click.
            draftButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "OpenBuilder";


        }
        else
        {
            dungeonNameText.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("draft.empty");
            cardText.GetComponent<TMP_Text>().text = "0";
            draftButton.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("draft.new");
            draftButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
            draftButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "OpenBuilder";
        }
    }

    void OpenBuilder()
    {
        // The chosen slot is saved before the scene change so it persists across the load.
        ObscuredPrefs.SetInt("draftID", draftID);
        ObscuredPrefs.Save();
        StartCoroutine(CoLoadLevel("BuilderBuilderScene"));
    }

    IEnumerator CoLoadLevel(string level)
    {
        // The target scene name goes into prefs before the transition coroutine starts.
        ObscuredPrefs.SetString("levelToLoad", level);
        ObscuredPrefs.Save();
        // Running the coroutine on the manager rather than this object lets the transition
        // continue if this item is destroyed or disabled.
        SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());

        yield return null;
    }
}
