/*
 * An abstract hand state that requires an Update, plus six states deriving from it (unarmed,
 * melee, charge and instant ranged, item use, consumable) whose Update bodies are empty.
 */
using UnityEngine;

public abstract class HandState
{
	public abstract void Update();

	public void Initialize(AnimationDetails anims)
	{
	}
}

public class UnarmedState : HandState
{
	public override void Update()
	{
		
	}
}

public class MeleeCombatState : HandState
{
	public override void Update()
	{
	}
}

public class ChargeRangedCombatState : HandState
{
	public override void Update()
	{

	}
}

public class InstantRangedCombatState : HandState
{
	public override void Update()
	{

	}
}

public class UseItemCombatState : HandState
{
	public override void Update()
	{

	}
}

public class ConsumableState : HandState
{
	public override void Update()
	{

	}
}
