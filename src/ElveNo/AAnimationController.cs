/*
 * Fires a fidget trigger on the Animator forever at random intervals within RetriggerRange. Each
 * time it also sets a random index between 0 and NumAnimations-1, so the Animator can pick a
 * variation.
 */
using System;
using ElveNo;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ElveNo
{
public class AAnimationController : MonoBehaviour
{
    public Animator Anim;
    public string AnimTriggerName = "Fidget";
    public string AnimIndexName = "FidgetIndex";
    public int NumAnimations = 1;
    public Vector2 RetriggerRange = new Vector2(10.0f, 20.0f);
    
    private IEnumerator Start()
    {
        while(true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(RetriggerRange.x, RetriggerRange.y));
            Anim.SetTrigger(AnimTriggerName);
            // Integer Random.Range excludes its upper bound, so NumAnimations 3 yields 0, 1 or 2.
            int animIndex = UnityEngine.Random.Range(0, NumAnimations);
            Anim.SetInteger(AnimIndexName, animIndex);
        }
    }

}

}
