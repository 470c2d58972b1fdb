/*
 * Plays the camera's "Appear" animation on wake, and on request plays a rover transition that
 * turns off the shared static controls flag for 1.2 seconds.
 */
using System.Collections;
using UnityEngine;

public class CameraControler : MonoBehaviour
{
    private static Animator _animator;
    private static CameraControler instance;
    public static bool enableControls;
    
    void Awake()
    {
        instance = this;
        enableControls = true;
        _animator = GetComponentInChildren<Animator>();
        _animator.SetTrigger("Appear");
    }

    public static void RoverAnimation()
    {
        enableControls = false;
        // The coroutine runs on the instance stored in Awake, so calling this before Awake throws.
        instance.StartCoroutine(instance.RefreshControl());
        _animator.SetTrigger("RoverTransition");
    }

    private IEnumerator RefreshControl()
    {
        yield return new WaitForSeconds(1.2f);
        enableControls = true;
    }
    
}
