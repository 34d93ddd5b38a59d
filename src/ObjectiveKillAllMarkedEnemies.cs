/*
 * Kill objective limited to an inspector list of enemies. Each listed enemy gets the mark prefab.
 * Awake removes nulls and duplicates before the base class counts and registers them, so the
 * target equals the number of distinct enemies listed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ObjectiveKillAllMarkedEnemies : ObjectiveDestroyItemsBase<EnemyBase>
{
    [SerializeField] private List<EnemyBase> _enemiesToKill;
    [SerializeField] private GameObject _markPrefab;

    public override void Awake()
    {
        // For example, [A, null, A, B] becomes [A, B], which gives a target of 2, and the warning
        // prints both lists.
        var enemiesToKill = _enemiesToKill
            .Where(enemy => enemy != null)
            .ToHashSet()
            .ToList();

        if (enemiesToKill.Count != _enemiesToKill.Count)
        {
            Debug.LogWarning($"Objective {GetObjectiveName()}: Ignoring duplicates and nulls in the list of enemies. " +
                             $"Before: {string.Join(", ", _enemiesToKill.Select(obj => obj?.ToString() ?? "[null]"))}\n" +
                             $"After: {string.Join(", ", enemiesToKill)}");
        }

        _enemiesToKill = enemiesToKill;
        base.Awake();
    }

    protected override void Reset()
    {
        objectiveName = "Kill all marked <sprite name=\"Icon_Skull\"> enemies";
    }

    protected override ICollection<EnemyBase> FindAllObjectsToRegister() => 
        _enemiesToKill;

    protected override void RegisterObject(EnemyBase enemy)
    {
        enemy.GetHealthSystemSafe().OnDeathEvent += OnObjectDestroyed;
        enemy.SetMark(_markPrefab, true);
    }
}
