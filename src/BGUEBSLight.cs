/*
 * Holds colour, intensity and softness for a light. Softness can be derived from the colour, drift
 * randomly in play mode, or come with colour and intensity copied from a Unity Light on the same
 * object while UEBSTwoLighting is active.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BGUEBSLight : MonoBehaviour {

	public Color color = Color.white;
	public float Intensity = 1f;
	public float Softness = 2f;
	public bool AutoSoftness;
	public bool ImmitateUnityLight=false;
	public bool RandomizeSoftnessOverTime;
	public float randomchangeSpeed = 5;
	public float ImmitateIntensMult = 1;
	Light lght;
	bool reset;
	float softgoal;
	void Awake () {
		lght = gameObject.GetComponent<Light> ();

        softgoal = UnityEngine.Random.value * 20f;
        if (Application.isPlaying)
        {
            // In play mode the multiplier is 1.1, which also scales down st in the auto-softness
            // formula.
            ImmitateIntensMult = 1.1f;

        }

	}
	void LateUpdate(){

		if (AutoSoftness) {
			// For white at Intensity 1 with a multiplier of 1, st and sc are both 1, and Softness
			// becomes (8 x 0.45) squared, which is 12.96.
			float st = ((color.r + color.g + color.b) / 3) * (Intensity/ImmitateIntensMult);
			float sc = Mathf.Pow ((1f - Mathf.Max (Mathf.Abs (color.r - color.g), color.r - color.b)),3f);
			Softness = Mathf.Pow((sc * 8f + (1 - st) * 6) *0.45f,2f);

		}

		if (Application.isPlaying) {
			if (RandomizeSoftnessOverTime) {
				// Lerp only approaches the goal, so a new goal is picked once Softness is within
				// 0.1 of it.
				if (Mathf.Abs (softgoal - Softness) > 0.1f) {	Softness = Mathf.Lerp (Softness, softgoal, Time.deltaTime * randomchangeSpeed); } 
				else { softgoal = Random.value * 20f; }
			}
		}

		if (UEBSTwoLighting.Active == false) {
			reset = false;
		} else {
		if (reset == false) {
				reset = true;
			}
		}


		if (ImmitateUnityLight && lght != null) {
			if (UEBSTwoLighting.Active) {

				Intensity =  lght.intensity*ImmitateIntensMult;
				color = lght.color;
				reset = true;
			
			}else{

				if (reset) {

					reset = false;
				}
			}

		}
	}



}
