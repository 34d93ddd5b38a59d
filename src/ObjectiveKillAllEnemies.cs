/// <summary>
/// Completes once every EnemyBase found at Awake has raised its death event.
/// </summary>
public class ObjectiveKillAllEnemies : ObjectiveDestroyItemsBase<EnemyBase>
{
    protected override void Reset()
    {
        objectiveName = "Kill all enemies";
    }
    
    protected override void RegisterObject(EnemyBase enemy)
    {
        enemy.GetHealthSystemSafe().OnDeathEvent += OnObjectDestroyed;
    }
}
