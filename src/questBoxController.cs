/*
 * Shows a quest-complete banner. Setup picks the quest text for a dealer or avatar quest, and for
 * the top or bottom line, then plays the banner animation. Bottom lines with a counter read the
 * saved win count against ten. A questID outside the listed cases leaves the text as it is, but
 * the animation still plays. CoDisplay then replaces the text with the completion message and
 * destroys the banner after about 4.3 seconds.
 */
using pumpkin.display; 
using pumpkin.text; 
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using I2.Loc;

using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.SceneManagement;

public class questBoxController : MonoBehaviour {

	public GameObject text;
	public bool isTopQuest;
	public bool isDealerQuest;
	/// <summary>
	/// Dealer quests handle IDs 1 and 2, and avatar quests handle IDs 1 to 3.
	/// </summary>
	public int questID;


	public void Setup(){
		if (isDealerQuest){
			if (isTopQuest){
				switch (questID){
				case 1:
					text.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("quest.dealer1.0");
					break;
				case 2:
					text.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("quest.dealer2.0");
					break;
				}
			}else{
				switch (questID){
				case 1:
					// This builds text such as the localized win label, then "7/10", then the
					// quest line, using the saved count of games won over 100.
					text.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("shop.win") + " " + ObscuredPrefs.GetInt("gamesWonOver100") + "/10 " + ScriptLocalization.Get("quest.dealer1.1");
					break;
				case 2:
					text.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("shop.win") + " " + ObscuredPrefs.GetInt("gamesWonOver120") + "/10 " + ScriptLocalization.Get("quest.dealer2.1");
					break;
				}
			}
		}else{
			if (isTopQuest){
				switch (questID){
				case 1:
					text.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("quest.avatar1.0");
					break;
				case 2:
					text.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("quest.avatar2.0");
					break;
				case 3:
					text.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("quest.avatar3.0");
					break;
				}
			}else{
				switch (questID){
				case 1:
					text.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("shop.win") + " " + ObscuredPrefs.GetInt("gamesWonWithoutAbility") + "/10 " + ScriptLocalization.Get("quest.avatar1.1");
					break;
				case 2:
					// Avatar quest 2 has no saved counter, so its bottom line is a fixed localized
					// string.
					text.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("quest.avatar2.1");
					break;
				case 3:
					text.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("shop.win") + " " + ObscuredPrefs.GetInt("gamesWonWithMoreThan20Life") + "/10 " + ScriptLocalization.Get("quest.avatar3.1");
					break;
				}
			}
		}

		StartCoroutine(CoDisplay());
		
	}

	IEnumerator CoDisplay(){

		// SLIDE DOWN
		iTween.MoveTo(gameObject, iTween.Hash("y", -220, "islocal", true, "easeType", iTween.EaseType.easeOutBounce, "time", 0.8f));

		AudioController.Play("cardUnlockQuest");

		// The steps are timed: a 1.5-second pause, the punch and text swap, a 1.8-second hold,
		// then a slide up to y 150. The banner is destroyed 1 second later, after the 0.8-second
		// slide has finished.
		yield return new WaitForSeconds(1.5f);

		// WAIT 1.5s, GFX
		// PUNCH AND CHANGE TEXT
		iTween.PunchScale(text, iTween.Hash("x", 0.3f, "y", 0.3f, "islocal", true, "time", 0.5f));
		text.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("quest.complete");

		yield return new WaitForSeconds(1.8f);

		iTween.MoveTo(gameObject, iTween.Hash("y", 150, "islocal", true, "easeType", iTween.EaseType.easeOutBack, "time", 0.8f));

		yield return new WaitForSeconds(1f);
		Destroy(gameObject);

	}

}
