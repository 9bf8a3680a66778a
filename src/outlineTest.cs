/*
 * Swaps the material shader to an outlined one while the pointer hovers the object's collider, and
 * back to Diffuse on exit.
 */
using UnityEngine;

public class outlineTest : MonoBehaviour {

     void OnMouseOver ()
    {
        this.GetComponent<Renderer>().material.shader = Shader.Find("Self-Illumin/Outlined Diffuse");
    }
    void OnMouseExit ()
    {
        this.GetComponent<Renderer>().material.shader = Shader.Find("Diffuse");
    }
}
