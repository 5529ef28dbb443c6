/// <summary>
/// The state machine that FSMState's states run in: one current state, entered and left as the
/// owner changes it, executed on each Update.
/// </summary>
public class FSM<T>
{
    private T owner;
    private FSMState<T> currentState;

    public void Configure(T owner, FSMState<T> initialState)
    {
        this.owner = owner;
        ChangeState(initialState);
    }

    /// <summary>
    /// Leaves the current state, then enters the new one; a state may change state again in Enter.
    /// </summary>
    public void ChangeState(FSMState<T> newState)
    {
        FSMState<T> oldState = currentState;
        currentState = newState;
        if (oldState != null)
        {
            oldState.Exit(owner);
        }
        if (newState != null)
        {
            newState.Enter(owner);
        }
    }

    public void Update()
    {
        if (currentState != null)
        {
            currentState.Execute(owner);
        }
    }
}
