/*
 * Bakes an ambient occlusion texture over the terrain by walking a grid of cells. At each cell it
 * renders an upward-facing, wide-angle camera through a replacement shader, handling
 * IterationsPerFrame cells per Update. Setting BakeNow or BakeSection starts a bake: the first
 * Update sets up the camera, buffers and grid origin, and later Updates advance the shared x and y
 * cursors. When the last row is done, the Color buffer becomes AoBaked and the camera is
 * destroyed. Clearing both flags at any time resets the cursors, so the next bake starts over.
 */
using UnityEngine;
using System;

using UnityEngine.SceneManagement;
using UnityObject = UnityEngine.Object;
using UnityEngine.Profiling;

using System.Diagnostics;
using System.Linq.Expressions;
using Object=UnityEngine.Object;



using System.Runtime.CompilerServices;
using UnityEngine.Serialization;

[ExecuteAlways]
public class AOBake:MonoBehaviour {


public int Res = 512;
public bool BakeNow;
public bool BakeSection;
public int IterationsPerFrame = 10;
public static bool IsBaking;
public static Vector3 BakePos;
public Vector3 SectionOffset;
public int SectionRes;
public int SampleRes = 32;
public float SectionScale = 1f;
public float AreaScale = 1f;

public Texture2D AoBaked;
public Texture2D Height;
[HideInInspector]
public Vector3 AoCorner;
public float AoScale;
public float PixelSize;
public bool DebugSamples;

Vector3[] samps;
Camera cm;
GameObject cmob;
float width;
float march;
TerrainData ter;
Terrain atr;
float sc;
Vector3 start;
Vector3 curmarch;
Color[] cols ;
RenderTexture rx;
Texture2D smp;
float tm;
Rect nr;
Color[] Summed;
Color[] Heights;
int mips ;
float wy;
int ytot;
public float starty;
public float startx;

bool BakeStarted;
	int framecount;
public int CurrentIteration;
public int TotalIterations;
int x;
int y;

void OnDrawGizmos(){


	TerrainData Test = gameObject.GetComponent<Terrain>().terrainData;

	// Both boxes are squares sized from the terrain's x extent and drawn flat 1000 units above the
	// object: the first shows the baked area, and the yellow one shows the section, scaled again
	// by SectionScale and moved by SectionOffset.
	Gizmos.DrawWireCube (transform.position +AreaOffset+ new Vector3 (Test.size.x * 0.5f, 1000, Test.size.x * 0.5f), new Vector3 (Test.size.x * AreaScale, 0.001f, Test.size.x * AreaScale));
	Gizmos.color = Color.yellow;
	Gizmos.DrawWireCube (transform.position + SectionOffset + AreaOffset +new Vector3 (Test.size.x * 0.5f, 1000, Test.size.x * 0.5f), new Vector3 (Test.size.x * SectionScale*AreaScale, 0.001f, Test.size.x * SectionScale*AreaScale));



}
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

	

		if (shad == null) {
			shad = Shader.Find ("Unlit/AoBaker");
		}

        if (BakeNow || BakeSection)
        {
            IsBaking = true;
        }
        else
        {
            IsBaking = false;
        }

		if (BakeNow || BakeSection) {

			
			framecount++;
				
			
			if (AoBaked == null) {
				AoBaked = new Texture2D (Res, Res, TextureFormat.RGBAHalf,true);
			}
			if (BakeStarted == false) {

				TotalIterations = Res * Res;
				CurrentIteration = 0;

				BakeStarted = true;
                ter = gameObject.GetComponent<Terrain>().terrainData;
                atr = gameObject.GetComponent<Terrain>();

			
				// One texel spans march world units, so a 1000-unit terrain with AreaScale 1 and
				// Res 512 gives a march of about 1.95.
				width = ter.size.x * AreaScale;
				sc = 1 - AreaScale;
				march = width / Res;
				PixelSize = march;

				if (BakeSection) {

					SectionRes = (int)(Res * SectionScale);
					// The section start is a fraction of the full texture: with SectionScale 0.5
					// and no offset, SectionRes is Res/2 and startx and starty are 0.25, so a 512
					// bake writes rows and columns 128 to 383.
					starty = (float)(1f-SectionScale) * 0.5f + SectionOffset.z / PixelSize / Res;
					startx =(float)(1f - SectionScale) * 0.5f + SectionOffset.x / PixelSize / Res;
					TotalIterations = SectionRes * SectionRes;
				} else {
					SectionRes = Res;
					starty = 0;
					startx = 0;
				}

				if (BakeSection) {
					sc = 1 - AreaScale * SectionScale;
				}
				// The walk starts half of the unbaked margin in from the terrain corner; with
				// AreaScale 1 and SectionScale 0.5 on a 1000-unit terrain, sc is 0.5 and the walk
				// starts 250 units in on both axes.
				start = transform.position + new Vector3 ((ter.size.x * sc) * 0.5f+AreaOffset.x, 0, (ter.size.x * sc) * 0.5f+AreaOffset.z);
				
				if (BakeSection) {


					start = transform.position + new Vector3 ((ter.size.x * sc) * 0.5f + AreaOffset.x +SectionOffset.x, 0, (ter.size.x * sc) * 0.5f + AreaOffset.z+SectionOffset.z);
				
				


				}

				// AoCorner and AoScale describe the whole area even for a section bake, so world
				// positions map to the full texture.
				AoCorner = transform.position + new Vector3 ((ter.size.x * (1 - AreaScale)) * 0.5f + AreaOffset.x, 0, (ter.size.x * (1 - AreaScale)) * 0.5f + AreaOffset.z);
				AoScale = 1 / width;
				curmarch = start;
                cols = new Color[Res * Res];

                if (BakeSection) {

					// A section bake keeps the existing pixels when the texture width matches Res
					// and fills white otherwise, so only the section's texels change.
					if(AoBaked.width == Res){
					cols = AoBaked.GetPixels();

					}else{

						Color w =new Color(1,1,1,1);
						for(int i = 0 ; i < cols.Length;i++){
						cols[i] = w;
						}

					}
                }

                cmob = new GameObject ("bakecam");
				cm = cmob.AddComponent<Camera> ();
				cm.fieldOfView = 150;
				cm.nearClipPlane = 0.05f;
				cm.farClipPlane = 500;
				cm.transform.eulerAngles = new Vector3 (-90, 0, 0);
				cm.clearFlags = CameraClearFlags.SolidColor;
				cm.backgroundColor = new Color (1, 1, 1, 1);


				cm.allowHDR = true;
				cm.enabled = false;
				cm.SetReplacementShader (shad, "RenderType");

				// The readback texture has mips, so its last level (index mips, 1x1) gives the
				// average of each render.
				rx = new RenderTexture (SampleRes, SampleRes, 1, RenderTextureFormat.ARGBFloat);
				smp = new Texture2D (SampleRes, SampleRes, TextureFormat.RGBAHalf, true);
				cm.targetTexture = rx;
				tm = Time.realtimeSinceStartup;
				nr = new Rect (0, 0, SampleRes, SampleRes);
				Summed = new Color[SampleRes * SampleRes];
				samps = new Vector3[Res * Res];
				mips = smp.mipmapCount - 1;

				wy = transform.position.y;
				ytot = 0;



			}

			RenderTexture.active = rx;

			bool StopIfFalse = false;
			Color bg = cm.backgroundColor;

			float ofz = 0;
			int hres  = SampleRes;
			// Index of the centre texel of the level-0 readback, for example 32 x 16 + 16 = 528
			// for SampleRes 32.
			int hitpart = hres * (hres / 2) + hres / 2;
			int mmps = mips;
			int wox = (int)(startx * Res);
			for (int i = 0; i < IterationsPerFrame; i++) {
				ytot = (y + (int)(starty * Res)) * Res;
				if (y < SectionRes) {
					CurrentIteration++;
					RenderTexture.active = rx;
					// The camera sits 0.6 units above the terrain surface in world space, and the
					// clear alpha is that height plus 4, so texels that hit nothing carry that
					// value in alpha.
					curmarch.y = atr.SampleHeight (curmarch) + wy + 0.6f;
					bg.a = curmarch.y+4;
					cm.backgroundColor = bg;
					cm.transform.position = curmarch;
					BakePos = curmarch;
					cm.Render ();
					// ReadPixels copies from the active render texture, which is why rx is made
					// active before each render.
					smp.ReadPixels (nr, 0, 0);
					smp.Apply ();
					Color ae = smp.GetPixels (mmps)[0];
					cols [ytot + x+ wox] = ae;
					// r stores the average raised to 0.45; when r is under 0.8 the camera is
					// raised 5 units and rendered again, and g stores that second average with the
					// same power, otherwise g equals r.
					cols [ytot + x+ wox].r = Mathf.Pow (ae.r,0.45f);

							Summed = smp.GetPixels (0);
						 ofz = 5;
						
					if (cols [ytot + x+ wox].r < 0.8f) {
						cm.transform.position += Vector3.up * ofz;

						cm.Render ();
						smp.ReadPixels (nr, 0, 0);
						smp.Apply ();
						ae = smp.GetPixels (mmps)[0];
				}

				cols [ytot + x+ wox].g =  Mathf.Pow(ae.r,0.45f);
					cols [ytot + x+ wox].b = curmarch.y;
					// Alpha stores the centre texel's alpha from the first render plus 0.5.
					ofz = Summed [hitpart].a;
					cols [ytot + x+ wox].a = ofz + 0.5f;
					curmarch.x += march;

					x++;
					// At the end of a row the cursor wraps to column 0 and the march position
					// moves one texel along z.
					if (x >= SectionRes) {
						x = 0;
						y++;
						curmarch.x = start.x;
						curmarch.z += march;
					ytot = (y + (int)(starty * Res)) * Res;
				}


			} else {

				StopIfFalse = true;
			}
		
			}

			UnityEngine.Debug.Log ("Baking Lighting: " + ((int)(((float)CurrentIteration / (float)TotalIterations) * 100f) + "%"));



			if (StopIfFalse) {
			
				// With the walk finished, the buffer replaces AoBaked and both flags are cleared,
				// so the next Update runs the reset block below.
				RenderTexture.active = null;
				BakeNow = false;
				BakeSection = false;
				y = 0;
				x = 0;
				if (DebugSamples) {
					if (samps != null) {
						for (int i = 0; i < samps.Length; i++) {
							UnityEngine.Debug.DrawRay (samps [i], Vector3.up);

						}
					}
				}

				AoBaked = new Texture2D (Res, Res, TextureFormat.RGBAHalf, true);
				AoBaked.SetPixels (cols);
				AoBaked.Apply ();
				UnityEngine.Debug.Log ("Bake Time: " + (Time.realtimeSinceStartup - tm)+" Total frames: "+framecount);
				DestroyImmediate (cmob);

			}
		}

		if (BakeNow == false && BakeSection == false) {
			if (cmob != null) {	DestroyImmediate (cmob); }
				x = 0;
				y = 0;
				BakeStarted = false;
				framecount = 0;
		}
	}

	public Shader shad;
	public Vector3 AreaOffset;
	internal static Color gj(Texture2D tx){		//get average
		Color[] pixels = new Color[tx.width*tx.height];

		Color aver;

		aver = new  Color(0,0,0,0);

		pixels = tx.GetPixels (0);
		for (int i = 0; i < pixels.Length; i++) {
			
			aver += pixels [i];
		}
		aver /= pixels.Length;
	
		return aver;
	
	}

	}
