/*
 * Fades a UI Text's alpha in, out, or in and then out, after a starting pause.
 */
using UnityEngine;
using UnityEngine.UI;
public class FadeText : MonoBehaviour
{
	public float FadeTime = 1;
	public float StartPauseTime = 1;
	public float HoldTime = 0.5f;
	Text TxtToFade;
	public bool FadeIn;
	public bool FadeOut;
	float CurFade;
	void Start()
	{
		TxtToFade = this.gameObject.GetComponent<Text>();
		// Fade-in starts transparent; when only fade-out is set, the text starts opaque.
		if(FadeIn)
		{
			SetTextFade(0);
			CurFade = 0;
		}
		else if(FadeOut)
		{
			SetTextFade(1);
			CurFade = 1;
		}
	}
	void SetTextFade(float FadeLevel)
	{
		TxtToFade.color = new Color(TxtToFade.color.r, TxtToFade.color.g, TxtToFade.color.b, FadeLevel);
	}
	void Update()
	{
		// The pause counts down every frame, and is refilled with HoldTime after a fade-in.
		StartPauseTime -= Time.deltaTime;
		if(StartPauseTime <= 0)
		{
			if(FadeIn)
			{
				// Alpha changes by 1/FadeTime per second; with the defaults and both flags set,
				// the text waits 1 s, fades in over 1 s, holds 0.5 s, then fades out over 1 s.
				CurFade = Mathf.Min(1, CurFade + Time.deltaTime * (1.0f / FadeTime));
				SetTextFade(CurFade);
				if(CurFade >= 1)
				{
					FadeIn = false;
					StartPauseTime = HoldTime;
				}
			}
			else if(FadeOut)
			{
				CurFade = Mathf.Max(0, CurFade - Time.deltaTime * (1.0f / FadeTime));
				SetTextFade(CurFade);
				if (CurFade <= 0)
				{
					FadeOut = false;
				}
			}
		}
		
	}
}
