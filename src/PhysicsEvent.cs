/*
 * Runs a timed area effect with sound. Each instance owns one BGPhysicsEvent record and, when
 * AtStart is set, adds it to the static CurrentPhysicsEvents list for other code to read. Update
 * moves the object and copies its position and forward into the record. While running, it also
 * grows the radii and advances the timer until Duration takes the record out of the list again.
 * Volumes follow the camera distance, and the explosion waits for a sound front spreading at 350
 * units per second. Releasing the god power input can end the effect early with a fade-out and
 * destroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class PhysicsEvent : MonoBehaviour
{
    public bool NoSound;
    public bool FadeOutSound;
    public bool RandomizeVerticalPosition;

    public float SoundRange = 10000;
    public float RandAmount; public bool RandomizeMoveDirection; public float MoveRandSpeed = 10; public bool SnapToGround;
    public Vector3 MoveDirection;

	public BGPhysicsEvent MyPhysics;

	public AudioClip NukeRumble, NukeExplosion, NukeWind;
    public float WindRange = 200;
    public float KillTime;
    private float ktimer;

    /// <summary>
    /// srce is the AudioSource already on this object; srce2 (wind) and srce3 (explosion) are made
    /// on child objects in Start and stay null unless AtStart is set and NoSound is off.
    /// </summary>
    private AudioSource srce, srce2, srce3;
    public bool AtStart;


    [System.Serializable]
    public class BGPhysicsEvent
	{ // class for organization
		public Vector3 SourcePosition;
		public Vector3 SourceDirection;

		public bool DirectionForce;
		public bool ClickActivated;
		public bool DestroyOnRelease;
		public bool ShrinkOnRelease;
		public bool ExpandOnStart;
        public bool ConstantForce;
		public bool IsActive;


		public float ForceAdd;
		public float CenterForceAdd;
		public float TwisterForce;
		public float Radius,	RadiusIncrease;
		public float SecondaryForceAdd;
		public float SecondaryRadius,	SecondaryRadiusIncrease;
		public float CurTimer;
		public float Duration = 8;
		public float SecondaryDuration = 4;
		public int Damage = 5000;
	}




	/// <summary>
	/// Remove does nothing if Update already dropped the record after Duration.
	/// </summary>
	private void OnDestroy()
	{
		
		if (CurrentPhysicsEvents != null)
		{
			CurrentPhysicsEvents.Remove(MyPhysics);
		}
	}

	float strtscl;
	void Start()
	{
        strtscl = transform.localScale.x;
		if (MyPhysics.ExpandOnStart)
		{
			transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
			curscale = 0.01f;
		}

		if (RandomizeMoveDirection)
		{
			// Random X and Z in [-1, 1] are normalised to a flat unit heading, then scaled so the
			// object drifts at MoveRandSpeed units per second.
			MoveDirection = new Vector3(-1 + Random.value * 2, 0, -1 + Random.value * 2).normalized;
			MoveDirection *= MoveRandSpeed;
		}

        srce = gameObject.GetComponent<AudioSource>();
        // Without AtStart the record is never listed and running stays false, so the timer and
        // radii never advance.
        if (AtStart) {
        if (!NoSound)
        {    
                GameObject srce2o = new GameObject("nuke wind");
                srce2o.transform.position = transform.position;
                srce2o.transform.parent = transform;
                srce2 = srce2o.AddComponent<AudioSource>();
                srce2.clip = NukeWind;
                srce2.Play();
        }


                if (!NoSound)
                {
                    GameObject srce3o = new GameObject("nuke LOUD");
                    srce3o.transform.position = transform.position;
                    srce3o.transform.parent = transform;
                    srce3 = srce3o.AddComponent<AudioSource>();
                }

                if (CurrentPhysicsEvents == null)
                {
                    CurrentPhysicsEvents = new List<BGPhysicsEvent>();
                }
                CurrentPhysicsEvents.Add(MyPhysics);
                running = true;
                MyPhysics.SourcePosition = transform.position;
                MyPhysics.SourceDirection = transform.forward;
                if (RandomizeVerticalPosition)
                {
                    MyPhysics.SourcePosition.y += RandAmount * Random.value;
                }
                if (!NoSound)
                {
                    // The rumble plays now; the explosion clip is only queued and starts in Update
                    // once the sound front reaches the camera.
                    srce.PlayOneShot(NukeRumble);
                    srce.clip = NukeExplosion;
                }
        }
	}

    float camdst;



    public ParticleSystem particle;
    float curscale;
    bool Kill;

    // Update is called once per frame
    void Update()
	{
        // Grows at 6 units per second up to the starting x scale, e.g. a start scale of 3 takes
        // about half a second from 0.01.
        if(MyPhysics.ExpandOnStart && !Kill)
        {
            if(curscale < strtscl)
            {
        curscale = Mathf.Min(strtscl,curscale + 6 * Time.deltaTime);
            transform.localScale = new Vector3(curscale,curscale,curscale);
            }
        }
		if(MyPhysics.DestroyOnRelease && !Kill)
		{
            if (InputManager.AllGlobalInputs[(int)InputManager.GlobalInputNames.UseGodPower].checkUp)
			{
                Kill = true;
            }
        }
        if(Kill)
        {
            // True only on the first kill frame: the object is detached and every child particle
            // system is stopped.
            if(ktimer <= 0)
            {
                transform.parent = null;
                foreach(ParticleSystem p in gameObject.GetComponentsInChildren<ParticleSystem>())
                {
                    p.Stop();
                }
            }
            ktimer += Time.deltaTime;
            // Linear fade over KillTime seconds, e.g. KillTime 2 removes 0.5 volume per second.
            srce.volume -= Time.deltaTime * (1/KillTime);
            if (srce3 != null)
                srce3.volume -= Time.deltaTime * (1/KillTime);
            // After KillTime the object is destroyed, or with ShrinkOnRelease first shrunk at 6
            // units per second down to 0.01.
            if(ktimer >= KillTime)
            {if(MyPhysics.ShrinkOnRelease)
                {
                    if (curscale > 0.01f)
                    {
                        Debug.Log("shrinking ");
                        curscale -= 6 * Time.deltaTime;
                        transform.localScale = new Vector3(curscale,curscale,curscale);
                    }else
                    Destroy(gameObject);
                }else
            Destroy(gameObject);
            }
        }
        transform.position += MoveDirection * Time.deltaTime;
        if (MyPhysics.ClickActivated)
        {
            if (InputManager.AllGlobalInputs[(int)InputManager.GlobalInputNames.UseGodPower].Check() > 0)
            {
                MyPhysics.IsActive = true;
            }
            else
            {
                MyPhysics.IsActive = false;
            }
        }
        if (SnapToGround)
        {
            RaycastHit r = new RaycastHit();
            // Casts down from 200 units above over 2000 units; on a miss the position is kept.
            if (Physics.Raycast(transform.position + Vector3.up * 200, Vector3.down, out r, 2000))
            {
                transform.position = r.point;
            }
        }
        // Reset from the transform every frame, so the vertical jitter below is a fresh random
        // offset rather than a running sum.
        MyPhysics.SourcePosition = transform.position;
		MyPhysics.SourceDirection = transform.forward;
        camdst = Vector3.Distance( Camera.main.transform.position,MyPhysics.SourcePosition);
        if (RandomizeVerticalPosition)
		{
			MyPhysics.SourcePosition.y += RandAmount * Random.value;
		}

		if (running)
		{

            // Reaching Duration unlists the record and stops the timer, but the object stays
            // alive.
            if (MyPhysics.CurTimer >= MyPhysics.Duration)
			{
				CurrentPhysicsEvents.Remove(MyPhysics);
				running = false;
				if(particle != null)
				particle.Stop();
			}

			if (MyPhysics.CurTimer >= MyPhysics.SecondaryDuration)
			{
				MyPhysics.SecondaryForceAdd = 0;
			}

			MyPhysics.Radius += MyPhysics.RadiusIncrease * Time.deltaTime;
			MyPhysics.CurTimer += Time.deltaTime;

			MyPhysics.SecondaryRadius += MyPhysics.SecondaryRadiusIncrease * Time.deltaTime;
		}

        if(!NoSound && srce2 != null)
        {
            
         // Full volume within WindRange, fading to zero over the next 100 units: with WindRange
         // 200, a camera 250 away gives 0.5.
         float newvol = Mathf.Max(0, Mathf.Min(1, 1 - (camdst -WindRange) / 100));
            srce2.volume = newvol;
        }

        if (!NoSound && !Kill && srce3 != null)
        {
            srce.pitch = Time.timeScale;
            srce3.pitch = Time.timeScale;

            // Linear falloff to zero at SoundRange: a camera 2500 away with SoundRange 10000 gives
            // 0.75, so both sources play at 0.6.
            float dst = Mathf.Pow(1 - Mathf.Min(1, Vector3.Distance(Camera.main.transform.position, transform.position) / SoundRange), 1);
            if (FadeOutSound && MyPhysics.CurTimer > MyPhysics.Duration - 1)
            {
                srce3.volume -= Time.deltaTime;
                srce.volume -= Time.deltaTime;
            }
            else
            {
                srce3.volume = dst * 0.8f;
                srce.volume = dst * 0.8f;
            }

            if (!played)
            {
                // A camera 700 units away hears the explosion after about 2 seconds; played keeps
                // it from restarting.
                SoundSpeed += 350 * Time.deltaTime;
                if (camdst < SoundSpeed)
                {
                    played = true;
                    srce.Play();
                    srce3.clip = NukeExplosion;
                    srce3.Play();
                }
            }
        }

		
	}

    float SoundSpeed;
    bool running;
    /// <summary>
    /// Shared by every instance; holds the records of effects still within their Duration.
    /// </summary>
    public static List<BGPhysicsEvent> CurrentPhysicsEvents;
    bool played;
}
