using UnityEngine;

/// <summary>
/// Adds timed sound and particle events to the "Take 001" and "Take 002" clips. The Animation
/// component must have each clip whose reference is set.
/// </summary>
public class EffectController : MonoBehaviour
{
    // Particle Emitter references
    public ParticleEmitter emit1;
    public float emit1Delay;
    // Audio references
    public AudioSource wav1;
    public float wav1Delay;
    // Particle Emitter references
    public ParticleEmitter emit2;
    public float emit2Delay;
    // Audio references
    public AudioSource wav2;
    public float wav2Delay;

    // Add the events programatically
    void Start()
    {
        // Create emitter event and push to "Take 001" animation
        if (emit1 != null)
        {
            // Time is in seconds from the clip start. The event calls its method by name on this
            // GameObject, so renaming playEmit1 and the like breaks it.
            AnimationEvent emitEvent = new AnimationEvent();
            emitEvent.functionName = "playEmit1";
            emitEvent.time = emit1Delay;
            GetComponent<Animation>()["Take 001"].clip.AddEvent(emitEvent);
        }

        // Create wav event and push to "Take 001" animation
        if (wav1 != null)
        {
            AnimationEvent wavEvent = new AnimationEvent();
            wavEvent.functionName = "playWav1";
            wavEvent.time = wav1Delay;
            GetComponent<Animation>()["Take 001"].clip.AddEvent(wavEvent);
        }

        // Create emitter event and push to "Take 002" animation
        if (emit2 != null)
        {
            AnimationEvent emitEvent = new AnimationEvent();
            emitEvent.functionName = "playEmit2";
            emitEvent.time = emit2Delay;
            GetComponent<Animation>()["Take 002"].clip.AddEvent(emitEvent);
        }

        // Create wav event and push to "Take 002" animation
        if (wav2 != null)
        {
            AnimationEvent wavEvent = new AnimationEvent();
            wavEvent.functionName = "playWav2";
            wavEvent.time = wav2Delay;
            GetComponent<Animation>()["Take 002"].clip.AddEvent(wavEvent);
        }
    }

    // First set of events
    void playWav1(AnimationEvent animEvent)
    {
        wav1.Play();
    }

    void playEmit1(AnimationEvent animEvent)
    {
        // One particle per event.
        emit1.Emit(1);
    }

    // Second set of events
    void playWav2(AnimationEvent animEvent)
    {
        wav2.Play();
    }

    void playEmit2(AnimationEvent animEvent)
    {
        emit2.Emit(1);
    }

    // Trigger the animation if you tap the screen
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
            {
                GetComponent<Animation>().CrossFade("Take 001");
                GetComponent<Animation>().CrossFadeQueued("Take 000", 0.3f, QueueMode.CompleteOthers);

            }
        // Reacts to the first touch anywhere on screen, and Space does the same. "Take 000"
        // follows once "Take 001" has played, with a 0.3 second fade.
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                GetComponent<Animation>().CrossFade("Take 001");
                GetComponent<Animation>().CrossFadeQueued("Take 000", 0.3f, QueueMode.CompleteOthers);
                
            }
        }
    }
    void TriggerMotion()
    {
        // Plays only if every child renderer is enabled; with no renderers it always plays. The
        // default clip is queued afterwards.
        Renderer[] rList = GetComponentsInChildren<Renderer>();
        foreach(Renderer r in rList)
        {
            if (!r.enabled)
            {
                return;
            }
        }
        GetComponent<Animation>().CrossFade("Take 001");
        GetComponent<Animation>().CrossFadeQueued(GetComponent<Animation>().clip.name);
    }

}
