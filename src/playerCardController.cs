/*
 * Builds a player card whose avatar animation is picked from saved preferences, then offers ways
 * for other code to drive it. Awake loads and parents the avatar clip. After that, callers can
 * switch its health animation, punch-scale it on a hit, restack its sprites and texts on a sorting
 * layer, or fade it out and destroy it. The avatar clip set in Awake is used by CheckPlayerHp,
 * FadeOut and MoveToLayer, so none of them works before Awake has run.
 */
using pumpkin.display; 
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using System.Linq;

using CodeStage.AntiCheat.ObscuredTypes;
using Holoville.HOTween;

/// <summary>
/// The GameObject fields are set in the Inspector, except playerClip, which Awake replaces with the
/// spawned avatar.
/// </summary>
public class playerCardController : MonoBehaviour {

	public GameObject numberTop;
	public GameObject numberBg1;
	public GameObject numberBg2;

	public GameObject shadow;
	public GameObject cardImg;
	public GameObject cardBg;
	public GameObject iconTop;
	public GameObject numberGold;
	public GameObject playerClip;

	public bool isAndroid;

	void Awake(){
		// Spawn avatar
		// Determine avatar id
		List<string> unlockedAvatars = ObscuredPrefs.GetString("unlockedAvatars").Split(',').ToList();
		string avatarId = "avatar";
		// The unlocked list is indexed by the active avatar. For example, activeAvatar 2 with
		// entry "1" gives "avatar2", and entry "0" gives "avatar0", plus "Android" if that
		// preference is on.
		if (unlockedAvatars[ObscuredPrefs.GetInt("activeAvatar")] == "0"){
			avatarId += "0";
			// Android?
			if (ObscuredPrefs.GetBool("androidActive")){
				avatarId += "Android";
				isAndroid = true;
			}
		} else {
			// AVATAR, NOT NORMAL
			avatarId += ObscuredPrefs.GetInt("activeAvatar").ToString();
		}

		// ANDROID
		if (ObscuredPrefs.GetInt("activeAvatar") == 0 && ObscuredPrefs.GetBool("androidActive") && !isAndroid){
			avatarId += "Android";
			isAndroid = true;
		}

		GameObject newPlayerClip = Instantiate(Resources.Load(avatarId)) as GameObject;
		newPlayerClip.transform.parent = gameObject.transform;
		newPlayerClip.transform.localScale = new Vector3(1, 1, 1);
		newPlayerClip.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
		newPlayerClip.transform.localPosition = new Vector3(0, 0, 0);

		playerClip = newPlayerClip;
	}

	/// <summary>
	/// Health falls into three brackets: 8 and up is normal, 4 to 7 is damage, and 3 or less is
	/// dead. For example, start 9 and end 5 plays normalToDamage. If start and end are in the same
	/// bracket, no animation plays.
	/// </summary>
	public void CheckPlayerHp(int start, int end){

		MovieClip playerClipAnim = playerClip.GetComponent<MovieClipBehaviour>().movieClip;


		// START IN THE 8 BRACKET
		if (start >= 8){
			if (end < 8 && end > 3){
				playerClipAnim.gotoAndPlay("normalToDamage");
				return;
			}else if (end <= 3){
				playerClipAnim.gotoAndPlay("normalToDead");
				return;
			}
		}

		// START IN THE DAMAGE BRACKET
		if (start < 8 && start > 3){
			if (end >= 8){
				playerClipAnim.gotoAndPlay("damageToNormal");
				return;
			}else if (end <= 3){
				playerClipAnim.gotoAndPlay("damageToDead");
				return;
			}
		}

		// START IN THE DEAD BRACKET
		if (start <= 3){
			if (end >= 8){
				playerClipAnim.gotoAndPlay("deadToNormal");
				return;
			}else if (end < 8 && end > 3){
				playerClipAnim.gotoAndPlay("deadToDamage");
				return;
			}
		}

	}

	public void FadeOut(){
		// The 1-second rise and 5-second tilt are still running when CoDestroy removes the object
		// after 0.3 seconds.
		iTween.MoveTo(gameObject, iTween.Hash("y", gameObject.transform.localPosition.y + 40, "islocal", true, "time", 1.0f));

		iTween.RotateTo(gameObject, iTween.Hash("z", Random.Range(15, -15), "islocal", true, "time", 5.0f));

		tk2dSprite[] sprites = new tk2dSprite[]{
			gameObject.GetComponent<tk2dSprite>(),
			shadow.GetComponent<tk2dSprite>(),
			iconTop.GetComponent<tk2dSprite>()
		};

		tk2dSlicedSprite[] slicedSprites = new tk2dSlicedSprite[]{
			numberBg1.GetComponent<tk2dSlicedSprite>(),
			numberBg2.GetComponent<tk2dSlicedSprite>()
		};

		TMPro.TMP_Text[] tmpUnitys = new TMPro.TMP_Text[]{
			numberTop.GetComponent<TMPro.TMP_Text>(),
			numberGold.GetComponent<TMPro.TMP_Text>()
		};

		// Each tween keeps the current RGB and animates only alpha to zero over 0.3 seconds, the
		// same delay passed to CoDestroy.
		foreach (tk2dSprite spr in sprites){
			HOTween.To(spr, 0.3f, new TweenParms().Prop("color", new Color(spr.color.r, spr.color.g, spr.color.b, 0f)));
		}    	

		foreach (tk2dSlicedSprite spr in slicedSprites){
			HOTween.To(spr, 0.3f, new TweenParms().Prop("color", new Color(spr.color.r, spr.color.g, spr.color.b, 0f)));
		}    	

		foreach (TMPro.TMP_Text spr in tmpUnitys){
			HOTween.To(spr, 0.3f, new TweenParms().Prop("color", new Color(spr.color.r, spr.color.g, spr.color.b, 0f)));
		}    	

		MovieClip p_Container = playerClip.GetComponent<MovieClipBehaviour>().movieClip;
		HOTween.To(p_Container, 0.3f, new TweenParms().Prop("alpha", 0f));

		StartCoroutine(CoDestroy(0.3f));
	}

	IEnumerator CoDestroy(float time){
		yield return new WaitForSeconds(time);
		Destroy(gameObject);
	}

	/// <summary>
	/// The parts are stacked relative to layer. For example, 10 gives shadow 9, card 10, avatar 11,
	/// number backgrounds 12, and icon and both texts 13.
	/// </summary>
	public void MoveToLayer(int layer){
		gameObject.GetComponent<tk2dSprite>().SortingOrder = layer;
		playerClip.GetComponent<SortingLayerExposed>().order = layer + 1;
		numberBg1.GetComponent<tk2dSlicedSprite>().SortingOrder = layer + 2;
		numberBg2.GetComponent<tk2dSlicedSprite>().SortingOrder = layer + 2;
		shadow.GetComponent<tk2dSprite>().SortingOrder = layer - 1;
		iconTop.GetComponent<tk2dSprite>().SortingOrder = layer + 3;
		numberTop.GetComponent<MeshRenderer>().sortingOrder = layer + 3;
		numberGold.GetComponent<MeshRenderer>().sortingOrder = layer + 3;
	}

	public void Hit(){
		StartCoroutine(CoHit());
	}

	IEnumerator CoHit(){
		iTween.PunchScale(gameObject, iTween.Hash("x", -0.4f, "y", -0.4f, "z", -0.4f, "time", 1.0f));
		yield return null;
	}

}
