/*
 * Fills two text objects with a localized streak count or gold score from fields set before
 * Display runs, then bounces the popup in, holds it, slides it out and destroys it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using TMPro;

public class gamecenterPopupController : MonoBehaviour
{
	public GameObject highscoreText;
	public GameObject goldText;

	public int score;
	public int streak;
	public bool isStreak;

	public void Display()
	{
		if (isStreak)
		{
			highscoreText.GetComponent<TMP_Text>().text = ScriptLocalization.Get("game.streakpopup");
		}
		else
		{
			highscoreText.GetComponent<TMP_Text>().text = ScriptLocalization.Get("game.gamecenterpopup");
		}
		if (isStreak)
		{
			string text = string.Empty;
			// Any streak above one takes the plural label; a streak of 1 or 0 takes the singular
			// one.
			if (streak > 1)
			{
				text = ScriptLocalization.Get("result.games");
			}
			else
			{
				text = ScriptLocalization.Get("result.game");
			}
			goldText.GetComponent<TMP_Text>().text = streak + " " + text;
		}
		else
		{
			goldText.GetComponent<TMP_Text>().text = score + " " + ScriptLocalization.Get("game.gold");
		}
		StartCoroutine(CoShow());
	}

	private IEnumerator CoShow()
	{
		iTween.MoveTo(gameObject, iTween.Hash("y", -135, "islocal", true, "easeType", "easeOutBounce", "time", 0.5f));
		AudioController.Play("menuAppear");
		yield return new WaitForSeconds(0.5f);
		AudioController.Play("highscore");
		// The stay, added to the 0.5 s drop and the 0.4 s exit wait, gives a show of about 3.9
		// seconds.
		yield return new WaitForSeconds(3f);
		iTween.MoveTo(gameObject, iTween.Hash("y", 124, "islocal", true, "easeType", iTween.EaseType.easeInBack, "time", 0.3f));
		// Waits 0.4 s, longer than the 0.3 s slide, so the tween ends before the object is
		// destroyed.
		yield return new WaitForSeconds(0.4f);
		Destroy(gameObject);
	}
}
