/*
 * Copies order into the attached Renderer's sortingOrder on Awake, and again when UpdateOrder is
 * called after order changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SortingLayerExposed : MonoBehaviour {
    public int order;
    
    void Awake(){
        Renderer renderer = gameObject.GetComponent<Renderer>();
        renderer.sortingOrder = order;
    }
    
    public void UpdateOrder(){
        Renderer renderer = gameObject.GetComponent<Renderer>();
        renderer.sortingOrder = order;
    }
}
