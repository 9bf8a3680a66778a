/*
 * Removes its own GameObject at start unless the stored isAmazon flag is true.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class amazonAnroidCheck : MonoBehaviour
{
	void Start()
	{
		if (!ObscuredPrefs.GetBool("isAmazon"))
        {
            Destroy(gameObject);
        }
	}
}
