/*
 * Spins a progress sprite from a coroutine that checks isRotating once per frame, so StopProgress
 * ends the spin on the next frame. When the spin ends, the snap flag can reset the sprite to no
 * rotation. The sprite stays visible after stopping until DisableIndicator hides it.
 */
using System.Collections;
using UnityEngine;

public class ProgressButton : NorvitiaMonoBehaviour
{
    public bool isRotating { get; private set; }
    public Transform transProgressSprite;
    public pDirection rotateDirection;

    private bool doSnapOnFinish = false;

	public void StartProgress(bool snapOnFinish = false)
    {
        // A call made while the sprite is already spinning is ignored, so its snap flag does not
        // replace the one in use.
        if (!isRotating)
        {
            doSnapOnFinish = snapOnFinish;
            transProgressSprite.gameObject.SetActive(true);
            isRotating = true;
            // A coroutine that a StopProgress in this frame left running is replaced, not doubled.
            StopCoroutine("Rotate");
            StartCoroutine("Rotate");
        }
    }

    public void StopProgress()
    {
        isRotating = false;
    }

    IEnumerator Rotate()
    {
        while (isRotating)
        {
            // Right turns about negative z and Left about positive z, and 360 degrees times
            // deltaTime gives one full turn per second.
            transProgressSprite.Rotate(((rotateDirection == pDirection.Right) ? -Vector3.forward : Vector3.forward) * 360 * Time.deltaTime);
            yield return null;
        }

		if(doSnapOnFinish == true)
		{
			transProgressSprite.localRotation = Quaternion.identity;
			doSnapOnFinish = false;
		}
    }

    public void DisableIndicator()
    {
        transProgressSprite.gameObject.SetActive(false);
    }

    public enum pDirection
    {
        Right,
        Left
    }
}
