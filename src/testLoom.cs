/*
 * Starts three threads through Loom. A waits frames and seconds, logs through main-thread
 * dispatches and then throws. B does the same in an endless loop, and C only hands this
 * GameObject's name back to the main thread. A coroutine interrupts A and B after 15 seconds.
 */
using System;
using System.Threading;
using Frankfort.Threading;
using UnityEngine;
using System.Collections;

public class testLoom : MonoBehaviour
{
    public Thread threadA;
    public Thread threadB;
    public Thread threadC;

    void Start()
    {
        threadA = Loom.StartSingleThread(EndingSingleThreadCoroutine, System.Threading.ThreadPriority.Normal, true);
        threadB = Loom.StartSingleThread(ContinuesSingleThreadCoroutine, System.Threading.ThreadPriority.Normal, true);
        // The GameObject passed here is what Work receives as _obj.
        threadC = Loom.StartSingleThread(Work, gameObject, System.Threading.ThreadPriority.Normal, true);
        StartCoroutine(AbortAllThreadsAfterDelay());
    }

    void Update()
    {
    }

    void Work(object _obj)
    {
        // The cast holds because Start passes gameObject; the name is read inside the dispatched
        // action, not on the worker thread.
        Loom.DispatchToMainThread(() =>
        {
            print(((GameObject)_obj).name);
        }, false, true);
    }

    void EndingSingleThreadCoroutine()
    {
        Debug.Log("Starting an Coroutine on a seperate Thread!");
        Loom.WaitForNextFrame(30);
        Loom.DispatchToMainThread(() =>
        {
            Debug.Log("I waited atleast 30 frames. Whats the current frameCount? : " + Time.frameCount);
        }, true, true);

        Loom.WaitForSeconds(10);
        Loom.DispatchToMainThread(() =>
        {
            Debug.Log("I waited atleast 10 seconds. Whats the current frameCount? : " + Time.frameCount);
        }, true, true);
        Debug.LogWarning("About the throw an error...");
        throw new Exception("This is an safe Error and should showup in the Console");
    }

    void ContinuesSingleThreadCoroutine()
    {
        Debug.Log("Starting an never ending Coroutine on a seperate Thread!");
        // Never exits by itself; the interrupt from AbortAllThreadsAfterDelay is what is meant to
        // stop it.
        while (true)
        {
            Loom.WaitForNextFrame(10);
            Loom.DispatchToMainThread(() =>
            {
                Debug.Log("I waited atleast 10 frames. Whats the current frameCount? : " + Time.frameCount);
            }, true, true);
            Loom.WaitForSeconds(1);
            Loom.DispatchToMainThread(() =>
            {
                Debug.Log("I waited atleast 1 second. Whats the current frameCount? : " + Time.frameCount);
            }, true, true);
        }
    }

    IEnumerator AbortAllThreadsAfterDelay()
    {
        yield return new WaitForSeconds(15);
        Debug.Log("Terminate thread A & B.");
        // IsAlive skips threads that have already ended, such as A once it has thrown.
        // Thread.Interrupt only takes effect when the thread blocks in a wait, sleep or join.
        if (threadA != null && threadA.IsAlive) { threadA.Interrupt(); }
        if (threadB != null && threadB.IsAlive) { threadB.Interrupt(); }

    }

}
