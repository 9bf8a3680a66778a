/*
 * Sets up a tutorial bubble's text and place and animates it in: the sprite and text are made
 * transparent, the bubble is lifted 40 units, then over half a second iTween drops it back to the
 * requested spot with a bounce while HOTween fades both to full opacity.
 */
using UnityEngine;
using UnityEngine.UI;

using Holoville.HOTween;

public class tutorialBubbleController : MonoBehaviour {

	public TMPro.TMP_Text bubbleText;
	public tk2dSlicedSprite shadow;

	public void CreateTutorialBubble (string text, float xPos, float yPos) {

        this.gameObject.name = "tutorialBubble";

		tk2dSlicedSprite bubbleSprite = this.gameObject.GetComponent<tk2dSlicedSprite>();

		bubbleText.text = text;
		this.gameObject.transform.localPosition = new Vector3(xPos, yPos,0f);


		bubbleSprite.color = new Color (bubbleSprite.color.r, bubbleSprite.color.g, bubbleSprite.color.b, 0f);
		bubbleText.color = new Color (bubbleText.color.r, bubbleText.color.g, bubbleText.color.b, 0f);

		this.gameObject.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y+40f, this.gameObject.transform.localPosition.z);
		// The target is read after the lift, so it equals yPos.
		iTween.MoveTo (this.gameObject,iTween.Hash("y",this.gameObject.transform.localPosition.y-40f, "islocal",true,"easeType", "easeOutBounce", "time",0.5f));

		HOTween.To (bubbleSprite, 0.5f, new TweenParms ().Prop ("color", new Color (bubbleSprite.color.r, bubbleSprite.color.g, bubbleSprite.color.b, 1)));
		HOTween.To (bubbleText, 0.5f, new TweenParms ().Prop ("color", new Color (bubbleText.color.r, bubbleText.color.g, bubbleText.color.b, 1)));

	}



}
