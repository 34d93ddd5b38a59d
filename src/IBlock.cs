/// <summary>
/// Exposes a blocking flag that callers can both read and set.
/// </summary>
public interface IBlock
{
    public bool IsBlocking { get; }
    public void SetBlocking(bool blocking);
}
