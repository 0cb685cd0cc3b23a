/*
 * Builds a 16 by 16 texture from a hand-written grid of colors when the component starts and
 * stores it in texturefinal.
 */
using UnityEngine;

/// <summary>
/// to make procedural texture within a component
/// </summary>
public class ManualImageToTexture : MonoBehaviour
{
	public Texture2D texturefinal;
	void Start () 
	{
		texturefinal = CreateImageTexture();
	}	
	
	Texture2D CreateImageTexture()
	{
		Color a = Color.black;
		
		Color aa = new Color(.35f,.2f,.1f);
		Color c = Color.green;
		Color cc = new Color(.4f,.8f,.2f);
		Color dk = new Color(.1f,.1f,.1f);
		Color gn = new Color(.2f,.4f,.2f);
		
		 // Row 0 is the top of the image; the rectangular initializer rejects ragged rows, so
		 // every row has to list exactly 16 colors.
		 Color[,]  GameTex = new Color[,]{
				{a,a,       a,      a,    a,   a,    a,    a,    a,    a,  a,    a,  a,  a,  a,  a },
				{a,a,       a,      a,    a,   a,   aa,   aa,  aa,  a,    a,   a,  a,  a,  a,  a },
				{a,a,       a,      a,    aa,  aa,  aa,   aa, aa,   aa,  a,  a,  a,  a,  a,  a },
				{a,a,       a,      aa,    aa, aa,    aa,  aa, aa,   aa, aa,  a,  a,  a,  a,  a },
				{a,a,       c,     aa,     aa,aa,    aa,  aa, aa,  aa,  aa,  aa, c, a,  a,   a },
				{a,c,       cc,   gn,      gn, aa,     aa,  aa, aa,  aa, gn,  gn, cc, c,  a,  a },				
				{a,c,       cc,   gn,      dk, dk,    aa,  aa, aa,  aa, dk,  dk, cc, c,  a,   a },
				{a,c,       cc,    cc,    dk, dk,    gn,  aa,  aa,  gn,  dk, cc,  cc, c,  a, a },		
				{a,c,      cc,     cc,    dk, dk,   gn,   gn,   gn,  gn,  dk, cc, cc, c,  a, a }, 	
				{a,c,      cc,     dk,   dk,  dk,   gn,   gn,  gn,  gn,  dk, cc, cc, c,  a, a },
				{a,c,      cc,     dk,    dk, dk,   gn,  gn,  gn,  dk,  dk,  cc, c,  c,  a, a },
				{a,c,      c,      cc,    dk, dk,  dk,   dk,  dk,  dk,  cc,  c,  c,  a,  a,  a },
				{a,a,       c,     cc,     cc,dk, dk,   dk,  dk,  cc,  cc,  c,  a, a,  a,  a },
				{a,a,      a,        c,    cc,   cc,  cc,  cc,  cc,  cc,  c, a, a,  a, a,a},
				{a,a,      a,        a,      c,  c,   c,    c,   c,    c,   a,   a,  a,  a, a, a  },
				{a,a,      a,        a,     a,     a,  a,    a,   a,     a,   a,   a,  a,  a,  a,  a }
		

		  };

		// Created with default settings, including mipmaps and bilinear filtering, which blends
		// neighbouring pixels when the image is scaled.
		Texture2D texundo = new Texture2D(16,16);
		for(int i=0;i<16;i++)
		{
			for(int j=0;j<16;j++)
			{
				// SetPixel counts y from the bottom, so row i goes to y = 15 - i, putting row 0 at
				// y 15, the top.
				texundo.SetPixel(j,15-i,GameTex[i,j]);
			}
		}
		// Apply uploads the SetPixel changes; without it the GPU copy of the texture stays
		// unchanged.
		texundo.Apply();
		return texundo;
	}
}
