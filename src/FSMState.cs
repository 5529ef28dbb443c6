// For the uninitiated, this is an example of a pattern known as an
// Abstract Base Class (ABC). The ABC defines an interface that is
// realized by subclasses. Here we also depend on a language feature
// called generics.
//
// For a really good article on ABC see:
//  http://www.eptacom.net/pubblicazioni/pub_eng/abc.html
//
// For info on generics see:
//  http://msdn.microsoft.com/en-us/library/sz6zd40f(v=vs.80).aspx

/// <summary>
/// The abstract class that defines a state. An instance of the FSM
/// state must exist for every possible state of the game. A state
/// machine exists for each and every object that can exist in the
/// game.
/// </summary>
/// <typeparam que 'T'=""> The type of owner that uses the state machine to
/// decide when to change states. The owner must also maintain a
/// reference to the state machine. 
public abstract class FSMState<T>
{
    /// <summary>
    /// Called by the owner when this state becomes active. This
    /// should call into the state machine to determine which state
    /// should respond to the Enter event.
    /// </summary>
    public abstract void Enter(T entity);

    /// <summary>
    /// Called by the owner during its update event. This should call
    /// into the state machine to determine which state should respond
    /// to the update event.
    /// </summary>
    public abstract void Execute(T entity);

    /// <summary>
    /// Called by the owner when this state becomes inactive. This
    /// should call into the state machine to determine which state
    /// should respond to the Exit event.
    /// </summary>
    public abstract void Exit(T entity);

    /// <summary>
    /// Prints out the readable name for this state.
    /// </summary>
    /// 
    /// <returns>Human-readable string representing this state</returns>
    public abstract string Name();

}
