/*
 * Poses a character for preview in the editor, or in play mode when TestInPlay is set. With
 * TestAnimation on, it samples the chosen clip from CharacterSetup3's list at the given frame and
 * adds each listed limb rotation offset. When TestAnimation is turned off, it snaps back once to
 * the Tpos clip, which defaults to the first listed clip.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PreviewAnimation : MonoBehaviour {
    public AnimationClip Tpos;
    public bool TestAnimation;
public bool TestInPlay;
    public int AnimationIndex;
    public int AnimationFrame;

    Animator Anim;
    CharacterSetup3 rend;
    // Use this for initialization
    void OnEnable () {
    Anim = gameObject.GetComponent<Animator>();
        rend = gameObject.GetComponent<CharacterSetup3>();
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (!TestAnimation)
        {
			if (!Application.isPlaying || TestInPlay)
			{


				if (Tpos == null)
				{
					Tpos = rend.MeshData.Animations[0].Clip;
				}
				if (Tpos != null)
				{
					// doneplay is set only while testing, so the reset to Tpos happens once after
					// a test ends rather than every frame.
					if (doneplay)
					{
						Anim.Play(Tpos.name, 0, 0);
						Anim.Update(Time.deltaTime);
					}
					doneplay = false;
				}
			}
    }
        if (TestAnimation)
        {
			if (!Application.isPlaying || TestInPlay)
			{
				doneplay = true;
				// AnimationFrame counts the clip's KeyFrames, so frame 3 of 6 is half way through.
				Anim.Play(rend.MeshData.Animations[AnimationIndex].Clip.name, 0, (float)AnimationFrame / rend.MeshData.Animations[AnimationIndex].KeyFrames);
				Anim.Update(Time.deltaTime);

				if (rend.MeshData.Animations[AnimationIndex].OtherOffsets.Length != 0)
				{
					Vector3 off;
					for (int i = 0; i < rend.MeshData.Animations[AnimationIndex].OtherOffsets.Length; i++)
					{
						off = (rend.MeshData.Animations[AnimationIndex].OtherOffsets[i].Limb.eulerAngles);
						off += rend.MeshData.Animations[AnimationIndex].OtherOffsets[i].OffsetRotation;
						rend.MeshData.Animations[AnimationIndex].OtherOffsets[i].Limb.eulerAngles = off;
					}
				}
			}
        }
    }
    bool doneplay;
}
