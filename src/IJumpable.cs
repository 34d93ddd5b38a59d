/// <summary>
/// A single-method contract for anything that can be told to jump.
/// </summary>
public interface IJumpable
{
    public void Jump();
}
