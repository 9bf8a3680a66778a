/*
 * Animates a popup text label. CreateFloater starts a coroutine that sets the text and sizes its
 * background to fit. The label then pops up with a bounce while fading in, drifts down while
 * fading out, and is removed. The child sprite named bg and the TextMeshPro text on this object
 * are driven together, so their colour and sorting stay in step.
 */
using System;
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using PathologicalGames;

public class removeFloater : MonoBehaviour
{
	public string floaterText;
	public int layer;
	
	public GameObject pool;
	
	public void CreateFloater(){
		StartCoroutine(DestroyFloater());
	}
	
	IEnumerator DestroyFloater () {
		tk2dSlicedSprite floaterBg = this.gameObject.transform.Find("bg").GetComponent<tk2dSlicedSprite>();
		TMPro.TMP_Text displayText = this.gameObject.GetComponent<TMPro.TMP_Text>();
		
		// Both start fully transparent so the later fade-in tweens begin from alpha zero.
		floaterBg.color = new Color(floaterBg.color.r, floaterBg.color.g, floaterBg.color.b, 0);
		displayText.color = new Color(displayText.color.r, displayText.color.g, displayText.color.b, 0);
		displayText.text = floaterText;
		// This size is measured once and used only for the background width below.
		var size = displayText.GetPreferredValues(floaterText);
		
		floaterBg.SortingOrder = layer;
		// Text draws one layer above the background. TextMeshPro sub-mesh children get the same
		// order, so no glyphs fall behind it.
		displayText.GetComponent<MeshRenderer>().sortingOrder = layer + 1;
		foreach (Transform t in displayText.transform)
		{
			if (t.GetComponent<TMPro.TMP_SubMesh>())
			{
				t.GetComponent<TMPro.TMP_SubMesh>().renderer.sortingOrder = layer + 1;	
			}
		}

		float customX = 0;
		
		// Size correcting
		if (size.x + 134 < 212)
		{
			customX = 212;	
		}
		else
		{
			customX = size.x + 134;
		}
		
		floaterBg.dimensions = new Vector2(customX, floaterBg.dimensions.y);
		
		// Starts at one tenth size, so the bounce up to 1.05 reads as a pop.
		this.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		
		iTween.MoveTo(this.gameObject, iTween.Hash("y", this.gameObject.transform.localPosition.y + 10, "islocal", true, "time", 0.5f, "easeType",  iTween.EaseType.easeOutBounce));
		iTween.ScaleTo(this.gameObject, iTween.Hash("x", 1.05f, "y", 1.05f, "z", 1.05f, "islocal", true, "time", 0.5f, "easeType",  iTween.EaseType.easeOutBounce));
		HOTween.To(displayText, 0.3f, new TweenParms().Prop("color", new Color(displayText.color.r, displayText.color.g, displayText.color.b, 1)));
		HOTween.To(floaterBg, 0.3f, new TweenParms().Prop("color", new Color(floaterBg.color.r, floaterBg.color.g, floaterBg.color.b, 1)));
		
		// Holds for a random 0.75 to 0.95 seconds before the descent starts.
		yield return new WaitForSeconds(UnityEngine.Random.Range(0.75f, 0.95f));
		
		iTween.ScaleTo(this.gameObject, iTween.Hash("x", 0.9f, "y", 0.9f, "z", 0.9f, "islocal", true, "time", 2f, "easeType",  iTween.EaseType.linear));
		iTween.MoveTo(this.gameObject, iTween.Hash("y", this.gameObject.transform.localPosition.y - 50, "islocal", true, "time", 2f, "easeType",  iTween.EaseType.linear));
		
		// The one-second fade starts halfway through the two-second descent.
		yield return new WaitForSeconds(1f);
		
		HOTween.To(displayText, 1f, new TweenParms().Prop("color", new Color(displayText.color.r, displayText.color.g, displayText.color.b, 0)));
		HOTween.To(floaterBg, 1f, new TweenParms().Prop("color", new Color(floaterBg.color.r, floaterBg.color.g, floaterBg.color.b, 0)));
		
		yield return new WaitForSeconds(1.2f);

		// Only whether pool is set is checked. The despawn always goes to the pool named Pool,
		// under that pool's transform.
		if (pool != null)
		{
			PoolManager.Pools["Pool"].Despawn(this.gameObject.transform, PoolManager.Pools["Pool"].transform);
		}
		else
		{
			GameObject.Destroy(this.gameObject);
		}
	}
}
