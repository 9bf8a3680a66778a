/*
 * Shows one special card of the collection and plays its unlock. Setup gives the card image the
 * sprite named by cardType. It keeps the pack cover visible while entry cardId of the
 * comma-separated specialCardUnlocked pref is "0". CoUnlock enlarges pack and card, drops a spark
 * at the key, reruns Setup and shrinks both back. The pack therefore only vanishes if the pref
 * already marks the card unlocked when Setup runs.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class collectionItemController : MonoBehaviour
{
	public string cardType;
	public int cardId;

	public void Setup()
	{
		// ","[0] is the comma character, so "1,1,0" gives three entries, and cardId must be below
		// that count.
		string[] specialCardUnlocks = ObscuredPrefs.GetString("specialCardUnlocked").Split(","[0]);

		transform.Find("card").gameObject.transform.Find("image").gameObject.GetComponent<tk2dSprite>().SetSprite(cardType);
		transform.Find("pack").gameObject.SetActive(specialCardUnlocks[cardId] == "0");
	}

	public void Unlock(Transform key)
	{
		StartCoroutine(CoUnlock(key.position));
	}

	IEnumerator CoUnlock(Vector3 keyPosition)
	{
		GameObject pack = transform.Find("pack").gameObject;
		GameObject card = transform.Find("card").gameObject;

		// scale up
		iTween.ScaleTo(pack, iTween.Hash("x", 1.2f, "y", 1.2f, "time", 1f, "islocal", true, "easeType", iTween.EaseType.easeOutElastic));
		iTween.ScaleTo(card, iTween.Hash("x", 1.2f, "y", 1.2f, "time", 1f, "islocal", true, "easeType", iTween.EaseType.easeOutElastic));

		yield return new WaitForSeconds(1.5f);

		// the key opens the pack
		GameObject sparkParticle = Instantiate(Resources.Load("sparkParticleRetina")) as GameObject;
		sparkParticle.transform.parent = GameObject.Find("Scaler").transform;
		sparkParticle.transform.localScale = new Vector3(1, 1, 1);
		sparkParticle.transform.position = keyPosition;

		// pop
		iTween.PunchScale(card, iTween.Hash("x", 0.4f, "y", 0.4f, "time", 1.5f));

		Setup();

		// wait for emissions to stop
		yield return new WaitForSeconds(1.5f);

		// scale down
		iTween.ScaleTo(pack, iTween.Hash("x", 1f, "y", 1f, "time", 0.3f, "islocal", true, "easeType", iTween.EaseType.easeOutBounce));
		iTween.ScaleTo(card, iTween.Hash("x", 1f, "y", 1f, "time", 0.3f, "islocal", true, "easeType", iTween.EaseType.easeOutBounce));
	}
}
