/*
 * Builds a 150 by 150 tk2dSlicedSprite from the Google Play player's icon, parented at this
 * object's origin, anchored upper left at sorting order 4. The source rect spans the whole
 * texture, so the icon must not be null, since its size is read.
 */
using UnityEngine;

public class userImageControllerAndroid : MonoBehaviour {

	Texture2D image;

	public void ShowImage (GooglePlayerTemplate player)
    {
        image = player.icon;

        GameObject sprite = tk2dSlicedSprite.CreateFromTexture<tk2dSlicedSprite>(image, tk2dSpriteCollectionSize.ForTk2dCamera(), new Rect(0, 0, image.width, image.height), new Vector2(0, 0));
		sprite.transform.parent = this.gameObject.transform;
		sprite.transform.localScale = new Vector3(1f,1f,1f);
		sprite.transform.localPosition = new Vector3(0f,0f,0f);
		sprite.GetComponent<tk2dSlicedSprite> ().anchor = tk2dBaseSprite.Anchor.UpperLeft;
		sprite.GetComponent<tk2dSlicedSprite> ().SortingOrder = 4;
		sprite.GetComponent<tk2dSlicedSprite>().SetBorder(0,0,0,0);
		sprite.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(150,150);

	}
}
