/*
 * Once Move is called, bobs the object forever, down 10 units and then up 10, each leg taking 1.8
 * seconds with sine easing.
 */
using UnityEngine;
using System.Collections;

public class moveFloatingCard : MonoBehaviour {

    public void Move()
    {
        StartCoroutine(CoMove());
    }

    IEnumerator CoMove()
    {
        while (true)
        {
            float time = 1.8f;
            // Each target is taken from the position at that moment, so if a leg has not fully
            // arrived, the offset carries into the next leg instead of being reset.
            iTween.MoveTo(this.gameObject, iTween.Hash(
                "y", this.gameObject.transform.localPosition.y - 10,
                "islocal", true,
                "easeType", iTween.EaseType.easeInOutSine,
                "time", time));

            yield return new WaitForSeconds(time);


            iTween.MoveTo(this.gameObject, iTween.Hash(
                "y", this.gameObject.transform.localPosition.y + 10,
                "islocal", true,
                "easeType", iTween.EaseType.easeInOutSine,
                "time", time));


            yield return new WaitForSeconds(time);
        }
    }
}
