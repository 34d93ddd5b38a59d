/// <summary>
/// Move state that does nothing on enter, tick or exit and never allows jumping.
/// </summary>
public class DummyState : IMoveState
{
    public string GetStateName() => "Dummy state";

    public void OnEnter()
    {
    }

    public void OnTick(float timeDelta)
    {
    }

    public void OnExit()
    {
    }

    public bool Jumpable() => false;
}
