/*
 * Registers every enemy in the scene, but the objective completes after _enemyCount deaths instead
 * of all of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectiveKillNumberOfEnemies : ObjectiveKillAllEnemies
{
    [SerializeField] private int _enemyCount;

    protected override void Reset()
    {
        objectiveName = "Kill enemies";
    }

    protected override int GetCount(ICollection<EnemyBase> enemies) =>
        _enemyCount;
}
