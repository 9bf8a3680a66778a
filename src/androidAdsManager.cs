/*
 * Destroys its own GameObject in Awake, before its Start could ever run.
 */
using UnityEngine;

public class androidAdsManager : MonoBehaviour
{

    void Awake()
    {
        Destroy(gameObject);
    }


}
