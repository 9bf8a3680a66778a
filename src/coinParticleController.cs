/*
 * Credits one gold and then animates its coin. StartMove adds the gold on the GameController and
 * starts the move. CoScale swells the coin to 1.2 and back over time. At the same moment the coin
 * sways out to one side, back, out to the other side and back, each leg taking a quarter of time.
 * obj "shop" sways along x; anything else sways along y.
 */
using UnityEngine;
using System.Collections;

public class coinParticleController : MonoBehaviour {

    public float time;
    public bool horizontal;
    public string obj;

    public void StartMove()
    {
        // one coin
        gameController GC = GameObject.Find("GameController").GetComponent<gameController>();
        // The gold is counted when the move starts, so it is already in the total during the
        // animation.
        GC.gold++;
        GC.UpdateMainDisplay();
        StartCoroutine(CoMove());
    }

    IEnumerator CoMove()
    {

        // Integer Random.Range excludes the top, so the roll is 1 to 100 and 1 to 49 flips the
        // sway: a 49 in 100 chance.
        int neg = 1;
        if (Random.Range(1, 101) < 50)
        {
            neg = -1;
        }

		// Recomputed on every move, so a value set on the field beforehand is overwritten.
		horizontal = false;
		if (obj == "shop")
        {
			horizontal = true;
        }


        StartCoroutine(CoScale());            
        // Integer range 50 to 99, the sway distance in local units.
        int with = Random.Range(50, 100);

		if (horizontal)
        {
			// Each target is taken from the position at the time of the call; with x0 and width
			// 70, the legs go to x0+70, x0, x0−70 and x0.
			iTween.MoveTo(this.gameObject, iTween.Hash(
				"x", this.gameObject.transform.localPosition.x + (with*neg),
				"islocal", true,
				"easeType", iTween.EaseType.easeInOutQuad,
				"time", time / 4));

			yield return new WaitForSeconds(time / 4);

			iTween.MoveTo(this.gameObject, iTween.Hash(
				"x", this.gameObject.transform.localPosition.x - (with*neg),
				"islocal", true,
				"easeType", iTween.EaseType.easeInOutQuad,
				"time", time / 4));

			yield return new WaitForSeconds(time / 4);

			iTween.MoveTo(this.gameObject, iTween.Hash(
				"x", this.gameObject.transform.localPosition.x - (with*neg),
				"islocal", true,
				"easeType", iTween.EaseType.easeInOutQuad,
				"time", time / 4));

			yield return new WaitForSeconds(time / 4);

			iTween.MoveTo(this.gameObject, iTween.Hash(
				"x", this.gameObject.transform.localPosition.x + (with*neg),
				"islocal", true,
				"easeType", iTween.EaseType.easeInOutQuad,
				"time", time / 4));

		}
		else
        {
			iTween.MoveTo(this.gameObject, iTween.Hash(
				"y", this.gameObject.transform.localPosition.y + (with*neg),
				"islocal", true,
				"easeType", iTween.EaseType.easeInOutQuad,
				"time", time / 4));

			yield return new WaitForSeconds(time / 4);

			iTween.MoveTo(this.gameObject, iTween.Hash(
				"y", this.gameObject.transform.localPosition.y - (with*neg),
				"islocal", true,
				"easeType", iTween.EaseType.easeInOutQuad,
				"time", time / 4));

			yield return new WaitForSeconds(time / 4);

			iTween.MoveTo(this.gameObject, iTween.Hash(
				"y", this.gameObject.transform.localPosition.y - (with*neg),
				"islocal", true,
				"easeType", iTween.EaseType.easeInOutQuad,
				"time", time / 4));

			yield return new WaitForSeconds(time / 4);

			iTween.MoveTo(this.gameObject, iTween.Hash(
			"y", this.gameObject.transform.localPosition.y + (with*neg),
			"islocal", true,
			"easeType", iTween.EaseType.easeInOutQuad,
			"time", time / 4));
		}

    }

    IEnumerator CoScale()
    {
        iTween.ScaleTo(this.gameObject, iTween.Hash(
            "x", 1.2f,
            "y", 1.2f,
            "z", 1.2f,
            "islocal", true,
            "easeType", iTween.EaseType.easeInOutQuad,
            "time", time / 2));

        yield return new WaitForSeconds(time / 2);

        iTween.ScaleTo(this.gameObject, iTween.Hash(
            "x", 1.0f,
            "y", 1.0f,
            "z", 1.0f,
            "islocal", true,
            "easeType", iTween.EaseType.easeInOutQuad,
            "time", time / 2));

    }

}
