/*
 * Plays a hint sequence over every PullRope found under this object in Start. StartHints first
 * stops any running sequence, then Hinting runs each rope's ReturnRope coroutine in parallel,
 * waits for all of them, and lights pin hints one after another. StopHints cancels the coroutines
 * and deactivates each rope's required pins for that rope.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HintSystem : MonoBehaviour
{
    private PullRope[] allRopes;
    private bool isOn;

    void Start()
    {
        allRopes = GetComponentsInChildren<PullRope>();
    }


    public void StartHints()
    {
        StopHints();
        isOn = true;
        StartCoroutine(Hinting());
    }

    public void StopHints()
    {
        // Does nothing unless a sequence was started, so the first StartHints call skips the pin
        // cleanup.
        if (!isOn)
            return;

        isOn = false;
        StopAllCoroutines();
        for (int i = 0; i < allRopes.Length; i++)
        {
            PullRope rope = allRopes[i];
            for (int k = 0; k < rope.requiredPins.Count; k++)
            {
                var pinManager = rope.requiredPins[k].GetComponent<Pin>();
                if (pinManager)
                    pinManager.DeactivatePin(rope);
            }
        }
    }

    IEnumerator Hinting()
    {
        var wait = new WaitForSeconds(.1f);
        var coroutines = new List<Coroutine>(allRopes.Length);
        for (int i = 0; i < allRopes.Length; i++)
        {
            PullRope rope = allRopes[i];
            var coroutine = StartCoroutine(rope.ReturnRope());
            coroutines.Add(coroutine);
        }

        foreach (var coroutine in coroutines)
        {
            yield return coroutine;
        }

        for (int iRope=0; iRope<allRopes.Length ; iRope++)
        {
            PullRope rope = allRopes[iRope];
            // Starts at index 1 and stops below half the count: with 7 pins, 7/2 = 3, so only pins
            // 1 and 2 get a hint, 0.1 s apart.
            for (int iPin = 1; iPin < rope.requiredPins.Count/2; iPin++)
            {
                var pin = rope.requiredPins[iPin].GetComponent<Pin>();
                if(pin)
                    pin.ActivateHint();
                yield return wait;
            }
        }
    }
}
