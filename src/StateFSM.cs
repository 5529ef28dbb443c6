/*
 * Defines the per-card state machine that DynCardTrackableEventHandler ticks, driven by its bin,
 * blost and binok flags. AnyStartState waits for a find and enters WaitInState, which either shows
 * a cached model at once or starts loading it. ShowState runs QuickShow until a loss occurs. A
 * loss while loading goes through OutWaitInState. Losses lead to DelState, which hides the model,
 * stops the roar, halts ticking and returns to AnyStartState.
 */
using UnityEngine;

#region LOADING STATE DEFINE
public class LoadStateFSM : FSM<DynCardTrackableEventHandler>{}

public class AnyStartState : FSMState<DynCardTrackableEventHandler>
{
	public override void Enter (DynCardTrackableEventHandler entity)
	{
	}
	
	public override void Execute (DynCardTrackableEventHandler entity)
	{
		
		// A find wins over a stale loss, and both flags are cleared on the way to WaitInState. A
		// loss on its own is simply discarded.
		if(entity.bin)
		{
			entity.bin = false ;
			entity.blost = false ;
			entity.ChangeState(entity.waitstate) ;
			return ;
		}
		
		else if(entity.blost)
		{
			entity.blost = false ;
		}
	}
	
	public override void Exit (DynCardTrackableEventHandler entity)
	{
	}
	
	public override string Name ()
	{
		return "AnyStartState" ;
	}
}

public class WaitInState : FSMState<DynCardTrackableEventHandler>
{
	public string animal_name ;
	
	public override void Enter(DynCardTrackableEventHandler entity)
	{
		// A cache hit skips loading. On a miss, the bundle path comes from Configs.dicitempath
		// under the key "android_path".
		CacheObj obj = entity.ctobj.FindObj(animal_name) ;
		
		if(obj != null)
		{
			entity.showstate.cobj = obj ;
			entity.ChangeState(entity.showstate) ;
			return ;
		}
		else
		{
			string path = Configs.dicitempath[animal_name]["android_path"];
			entity.StartCoroutine( entity.Load(path) ) ;
		}
	}
	public override void Execute (DynCardTrackableEventHandler entity)
	{
		// binok comes from Load. The lookup uses animal_name, so the result is null if the
		// bundle's name differs from it.
		CacheObj obj = entity.ctobj.FindObj(animal_name) ;
		if(entity.binok)
		{
			entity.binok = false ;
			entity.showstate.cobj = obj ;
			entity.ChangeState(entity.showstate) ;
		}
		else if(entity.blost)
		{
			entity.blost = false ;
			entity.ChangeState(entity.outstate) ;
		}
	}
	
	public override void Exit (DynCardTrackableEventHandler entity)
	{
	}
	
	public override string Name ()
	{
		return "WaitInState" ;
	}
}

public class ShowState : FSMState<DynCardTrackableEventHandler>
{
	//回傳物件
	public CacheObj cobj ;
	public override void Enter (DynCardTrackableEventHandler entity)
	{
		entity.StartCoroutine(entity.QuickShow(cobj)) ;
	}
	public override void Execute (DynCardTrackableEventHandler entity)
	{
		//lost then transfer to del
		if(entity.blost)
		{
			entity.blost = false ;
			entity.delstate.cobj = cobj ;
			entity.ChangeState(entity.delstate) ;
		}
		else
		{
			// Repeated finds while the model is shown are absorbed.
			entity.bin = false ;
		}
	}
	
	public override void Exit (DynCardTrackableEventHandler entity)
	{

	}
	
	public override string Name ()
	{
		return "ShowState" ;
	}
}


public class OutWaitInState : FSMState<DynCardTrackableEventHandler>
{
	public override void Enter(DynCardTrackableEventHandler entity)
	{
	}
	/// <summary>
	/// If the load finishes after the loss, the machine goes straight to DelState. A new find only
	/// clears bin and waits for another tick. With neither flag set, DelState follows at once.
	/// </summary>
	public override void Execute (DynCardTrackableEventHandler entity)
	{
		//if get(Load)
		if(entity.binok)
		{
			entity.binok = false ;
			entity.ChangeState(entity.delstate) ;
		}
		
		else if(entity.bin)
		{
			entity.bin = false ;
		}
		else
		{
			entity.ChangeState(entity.delstate) ;
		}
	}
	
	public override void Exit (DynCardTrackableEventHandler entity)
	{
	}
	
	public override string Name ()
	{
		return "OutWaitInState" ;
	}
}

public class DelState : FSMState<DynCardTrackableEventHandler>
{
	public CacheObj cobj ;
	public override void Enter (DynCardTrackableEventHandler entity)
	{
		// Clearing brunningFSM stops Update from ticking the machine until the next find.
		entity.Del(cobj) ;
		
		entity.StopRoar() ;
		entity.brunningFSM = false ;
		entity.blost = false ;
		entity.ChangeState(entity.anystate) ;
	}
	public override void Execute (DynCardTrackableEventHandler entity)
	{
		// Acts only if ticking resumed while this state was current.
		if(entity.brunningFSM)
		{
			entity.brunningFSM = false ;
			entity.blost = false ;
			entity.ChangeState(entity.anystate) ;
		}
	}
	
	public override void Exit (DynCardTrackableEventHandler entity)
	{

	}
	
	public override string Name ()
	{
		return "DelState" ;
	}
}
#endregion
