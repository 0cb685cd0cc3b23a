using UnityEngine;

/// <summary>
/// An RTS order target: a point armies are sent to. On start it takes a search slot from
/// NavGrid.AddTarget, which also sets Team to its place in NavGrid.TargetList, the id that orders
/// use. It then runs the expanding order search around itself a batch a frame, and once that is
/// done it sets Active, so NavGrid keeps its path field fresh with FullSearch. Moving the target
/// starts the search again from the new spot.
/// </summary>
public class Target : MonoBehaviour
{
    /// <summary>
    /// Id (Team) of the target that registered last: the order given to selected units.
    /// </summary>
    public static int LatestTarg;

    public int SearchGrid = -1;
    public int Team;
    public bool Active;
    public int RangeSearchAmount = 256;
    public int FormationLength = 10;
    public Vector3 LastPosition;
    public int TargetsTeam;
    public bool AvoidEnemies;

    // Iterations per frame after the first batch. TargetSearch grows the area by one group of 16
    // cells every 17 iterations.
    const int SearchBatch = 17;

    bool started;
    int searched;
    Vector3 searchPosition;

    void Start()
    {
        started = true;
        Register();
    }

    void OnEnable()
    {
        // The first enable is handled by Start, after every Awake has run (NavGrid makes its list
        // there). Later enables, e.g. a campaign trigger turning the target on, search again.
        if (started)
        {
            Register();
        }
    }

    void OnDisable()
    {
        Active = false;
    }

    void Register()
    {
        if (NavGrid.TargetList == null || NavGrid.maxActiveTargets <= 0 || NavGrid.maxActiveTargetSearches <= 0)
        {
            return;
        }
        if (SearchGrid < 0 || !NavGrid.TargetList.Contains(this))
        {
            NavGrid.AddTarget(this);
        }
        LatestTarg = Team;
        // With no origin given, the formation faces along the target's own forward.
        if (LastPosition == Vector3.zero)
        {
            LastPosition = transform.position - transform.forward;
        }
        RestartSearch();
    }

    void RestartSearch()
    {
        Active = false;
        searched = 0;
        searchPosition = transform.position;
    }

    void Update()
    {
        if (SearchGrid < 0 || NavGrid.navGpu == null)
        {
            return;
        }
        if ((transform.position - searchPosition).sqrMagnitude > 1f)
        {
            LastPosition = searchPosition;
            RestartSearch();
        }
        int total = SearchBatch * (RangeSearchAmount / 16 + 1);
        if (searched < total)
        {
            int batch = SearchBatch;
            if (searched == 0 && NavGrid.startSearch > 0)
            {
                batch = NavGrid.startSearch;
            }
            batch = Mathf.Min(batch, total - searched);
            NavGrid.TargetSearch(transform.position, Team, RangeSearchAmount, true, FormationLength, searched, batch, SearchGrid, LastPosition, TargetsTeam, AvoidEnemies);
            searched += batch;
            if (searched >= total)
            {
                Active = true;
            }
        }
    }
}
