/*
 * Holds one unit row's menu controls; a category change resets the unit choice to the first entry,
 * refreshes this row's unit list and flags army sizes for update.
 */
using UnityEngine.UI;
using UnityEngine;

public class ParentUnitMenu : MonoBehaviour
{
    public Dropdown Category;
    public Dropdown Unit;
    public Dropdown Team;
    public InputField Amount;
    public Dropdown Orders;
    public InputField Space;
    public InputField Rank;
    public BattleMenu Bm;
    public Button Delete;
    public RectTransform ArmyUi;

    public void ChangeCategory()
    {
        {
            Unit.value = 0;
            Bm.RefreshUnitTypes(this);
            BattleMenu.UpdateArmySizes = true;
        }
    }
}
