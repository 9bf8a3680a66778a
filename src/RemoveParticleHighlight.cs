/*
 * Turns a particle effect on and off. StartParticle shows the object and plays with emission
 * enabled. Remove stops the effect and hides the object.
 */
using UnityEngine;
using System.Collections;


public class RemoveParticleHighlight : MonoBehaviour
{
    ParticleSystem ps;
    
    void Awake ()
    {
        // Cached once here, so both public methods need a ParticleSystem on this same object.
        ps = gameObject.GetComponent<ParticleSystem>();
    }

    public void Remove ()
	{
        ps.Stop();
        gameObject.SetActive(false);
	}

    IEnumerator CoRemove()
    {
        while (ps.IsAlive())
            yield return null;
    }

    public void StartParticle()
	{
        gameObject.SetActive(true);
        ParticleSystem.EmissionModule em = ps.emission;
        em.enabled = true;
        ps.Play();
    }
}
