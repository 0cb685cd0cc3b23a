/*
 * Loads an asset bundle from StreamingAssets and instantiates its first asset as a GameObject.
 */
using UnityEngine;

public class testload : MonoBehaviour {
    public string loadprefab;

    void Start()
    {
        AssetBundle bd = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/" + loadprefab);
        Instantiate(bd.LoadAsset<GameObject>(bd.GetAllAssetNames()[0]));
    }

    void Update () {
		
	}
}
