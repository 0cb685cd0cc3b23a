// Stand-in for the Exploder package: exploding an object removes it from view (its GameObject is
// deactivated); ExplodeRadius does so for every active object tagged "Exploder" within Radius.
using UnityEngine;

namespace Exploder
{
    public class ExploderObject : MonoBehaviour
    {
        public float Radius = 10f;

        public void ExplodeObject(GameObject target)
        {
            if (target != null)
            {
                target.SetActive(false);
            }
        }

        public void ExplodeRadius()
        {
            Vector3 center = transform.position;
            foreach (GameObject go in GameObject.FindGameObjectsWithTag("Exploder"))
            {
                if (go != gameObject && (go.transform.position - center).magnitude <= Radius)
                {
                    go.SetActive(false);
                }
            }
        }
    }
}

namespace Exploder.Utils
{
    public static class ExploderSingleton
    {
        private static ExploderObject instance;

        public static ExploderObject Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Object.FindObjectOfType<ExploderObject>() ?? new GameObject("Exploder").AddComponent<ExploderObject>();
                }
                return instance;
            }
        }
    }
}
