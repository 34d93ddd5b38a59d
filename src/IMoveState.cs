/// <summary>
/// Contract for a movement state: a name, enter, per-tick and exit hooks, and a jump check.
/// </summary>
public interface IMoveState
{
    public string GetStateName();
    
    public void OnEnter();

    public void OnTick(float timeDelta);
    
    public void OnExit();

    public bool Jumpable();
}
