/*
 * Compresses every map image in the assigned listing when the Compress box is ticked, also in edit
 * mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CompressMapImages : MonoBehaviour
{
	public bool Compress;
	public MapListing Maps;
	public Texture2D textest;
	void Start()
	{
	}
	void Update()
	{
        if (Compress)
        {
			// Cleared first so the compression runs once per tick; Compress(false) uses the
			// lower-quality setting.
			Compress = false;
			for(int i = 0; i < Maps.Maps.Count; i++)
            {
				Maps.Maps[i].MapImage.Compress(false);
            }
        }
	}
}
