/*
 * Describes how a weapon model attaches to a character: the weapon and hand transforms, the effect
 * and scope anchors, the shot directions and the muzzle-flash renderers. It runs in edit mode, so
 * ticking createPrefab in the Inspector makes the next Update call CreatePrefab and then untick
 * the flag. The copy constructor and CopyHandler assign the same fields by reference.
 * GetAlignedDirection snaps a direction to the closest of a transform's six local axes, and
 * SetupMuzzleFlash picks out the avatar renderers that match one level of detail in the mesh data.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class WeaponHandler : MonoBehaviour
{
    /// <summary>
    /// Works as an Inspector button: Update clears it before calling CreatePrefab, so each tick
    /// triggers a single call.
    /// </summary>
    public bool createPrefab;

    public Army army;

    public CharacterSetup3 charSetup;

    public WeaponType weaponType;

    public HandPrefab handType;

    public Transform weaponObject;

    [Tooltip("rightWeapon and leftWeapon are for dual wield weapons like two guns or sword and shield, etc.")]
    public Transform rightWeapon;
    [Tooltip("rightWeapon and leftWeapon are for dual wield weapons like two guns or sword and shield, etc.")]
    public Transform leftWeapon;

    /// <summary>
    /// HideInInspector keeps these fields serialized but hidden, so values set from code persist
    /// with the object.
    /// </summary>
    [HideInInspector]
    public Transform rightHandAttach;
    [HideInInspector]
    public Transform leftHandAttach;

    public Transform attackEffectAttach;

    [Tooltip("To setup this, possess a unit, go first person.  Then on the Player object, modify the first person sight setup values until the gun's sights are centered and the gun is aligned.")]
    public Transform scopeCamPos;

    public Vector3 shotDirection;
    [HideInInspector]
    public Vector3 rightShotDirection;
    [HideInInspector]
    public Vector3 leftShotDirection;

    public Renderer[] muzzleFlash;

    public WeaponHandler()
    {

    }

    /// <summary>
    /// Copies every field except createPrefab. The Transforms and the muzzleFlash array are shared
    /// with the reference object, not duplicated.
    /// </summary>
    public WeaponHandler(WeaponHandler reference)
    {
        army = reference.army;
        charSetup = reference.charSetup;
        weaponType = reference.weaponType;
        handType = reference.handType;
        weaponObject = reference.weaponObject;
        rightWeapon = reference.rightWeapon;
        leftWeapon = reference.leftWeapon;
        rightHandAttach = reference.rightHandAttach;
        leftHandAttach = reference.leftHandAttach;
        attackEffectAttach = reference.attackEffectAttach;
        scopeCamPos = reference.scopeCamPos;
        shotDirection = reference.shotDirection;
        rightShotDirection = reference.rightShotDirection;
        leftShotDirection = reference.leftShotDirection;
        muzzleFlash = reference.muzzleFlash;
    }

    /// <summary>
    /// Assigns the same fields as the copy constructor, but into an existing handler, so the
    /// muzzleFlash array is shared with the reference.
    /// </summary>
    public void CopyHandler(WeaponHandler reference)
    {
        army = reference.army;
        charSetup = reference.charSetup;
        weaponType = reference.weaponType;
        handType = reference.handType;
        weaponObject = reference.weaponObject;
        rightWeapon = reference.rightWeapon;
        leftWeapon = reference.leftWeapon;
        rightHandAttach = reference.rightHandAttach;
        leftHandAttach = reference.leftHandAttach;
        attackEffectAttach = reference.attackEffectAttach;
        scopeCamPos = reference.scopeCamPos;
        shotDirection = reference.shotDirection;
        rightShotDirection = reference.rightShotDirection;
        leftShotDirection = reference.leftShotDirection;
        muzzleFlash = reference.muzzleFlash;
    }

    public void InitializeSightTransforms()
    {

    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (createPrefab)
        {
            // Cleared before the call, so the flag is reset even if CreatePrefab throws.
            createPrefab = false;
            CreatePrefab(null);
        }
    }

    public bool CreatePrefab(Transform cam)
    {
        return false;
    }

    private void FinalizePrefab(Vector3 parPos, Quaternion parRot, Vector3 parScale, Transform cam)
    {
    }

    private void FinalizePrefab(Vector3 rightParPos, Quaternion rightParRot, Vector3 rightParScale, Vector3 leftParPos, Quaternion leftParRot, Vector3 leftParScale, Transform cam)
    {
    }

    /// <summary>
    /// Returns the first of ±forward, ±up and ±right whose dot product with reference exceeds 0.75.
    /// For unit vectors that means the two lie within about 41.4 degrees of each other. Since the
    /// axes are 90 degrees apart, at most one axis can match a unit reference. A reference longer
    /// than 1 scales the dot product up and loosens the test.
    /// </summary>
    private Vector3 GetAlignedDirection(Vector3 reference, Transform test)
    {
        // Example: a reference of (0,0,1) and a test transform turned 30 degrees about y give a
        // dot of about 0.866, so test.forward is returned.
        if (Vector3.Dot(reference, test.forward) > 0.75f)
        {
            return test.forward;
        }
        if (Vector3.Dot(reference, -test.forward) > 0.75f)
        {
            return -test.forward;
        }
        if (Vector3.Dot(reference, test.up) > 0.75f)
        {
            return test.up;
        }
        if (Vector3.Dot(reference, -test.up) > 0.75f)
        {
            return -test.up;
        }
        if (Vector3.Dot(reference, test.right) > 0.75f)
        {
            return test.right;
        }
        if (Vector3.Dot(reference, -test.right) > 0.75f)
        {
            return -test.right;
        }
        // Returned when no axis is close enough. For example, a reference midway between forward
        // and right has a dot of about 0.707 with each axis.
        return Vector3.zero;
    }

    /// <summary>
    /// A muzzleFlashIndexLod of 0 leaves muzzleFlash unchanged. Otherwise, for each skinned mesh in
    /// that level of detail, the first avatar renderer with the same name and the same sharedMesh
    /// is taken; entries with no match are skipped, and the result replaces muzzleFlash. An index
    /// outside Lods throws.
    /// </summary>
    private void SetupMuzzleFlash(Army army, CharacterSetup3 charSetup, GameObject avatar)
    {
        //Getting this set up to work for muzzle effect
        if (army.muzzleFlashIndexLod != 0)
        {
            if (charSetup.MeshData.Lods[army.muzzleFlashIndexLod].SkinnedMeshes.Length > 0)
            {
                List<SkinnedMeshRenderer> muzzleEffects = new List<SkinnedMeshRenderer>();
                SkinnedMeshRenderer[] renderers = avatar.GetComponentsInChildren<SkinnedMeshRenderer>();

                for (int i = 0; i < charSetup.MeshData.Lods[army.muzzleFlashIndexLod].SkinnedMeshes.Length; i++)
                {
                    for (int j = 0; j < renderers.Length; j++)
                    {
                        if (charSetup.MeshData.Lods[army.muzzleFlashIndexLod].SkinnedMeshes[i].name == renderers[j].name && charSetup.MeshData.Lods[army.muzzleFlashIndexLod].SkinnedMeshes[i].sharedMesh == renderers[j].sharedMesh)
                        {
                            muzzleEffects.Add(renderers[j]);
                            // The break keeps at most one renderer per mesh entry; two entries
                            // matching the same renderer would add it twice.
                            break;
                        }
                    }
                }

                muzzleFlash = muzzleEffects.ToArray();
            }
        }
    }
}
