/*
 * Tracks a level's objectives and its timer. Awake collects every IObjective among its children,
 * subscribes to their complete and failed events, and stops the level when the player dies. Time
 * accumulates only after StartLevel. Completing the last mandatory objective wins the level, and
 * failing any mandatory one loses it. EndLevel acts only while the level is active: it submits a
 * won time as a best time and shows LevelBeatView.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelObjectives : MonoBehaviour
{
    public Level level;
    [DisplayOnly] private float _levelTimer = 0f;

    public bool IsLevelActive { get; private set; } = false;
    public float LevelTime => _levelTimer;

    private List<IObjective> _allObjectives = new();

    public void StartLevel()
    {
        IsLevelActive = true;
    }

    private void Awake()
    {
        _allObjectives = FindAllObjectives();
        foreach (var objective in _allObjectives)
        {
            RegisterObjective(objective);
        }

        var player = GameObject.Find("Player");
        player.GetComponentInChildren<HealthSystem>().OnDeathEvent += () => IsLevelActive = false;

        level = GetComponentInParent<Level>();
    }

    private void Update()
    {
        if (IsLevelActive)
        {
            _levelTimer += Time.deltaTime;
        }
    }

    private void RegisterObjective(IObjective objective)
    {
        objective.OnObjectiveComplete += ObjectiveCompleted;
        objective.OnObjectiveFailed += ObjectiveFailed;
    }

    private void ObjectiveCompleted(IObjective completedObjective)
    {
        // Optional completions never end the level, because the check runs only when a mandatory
        // objective completes.
        if (completedObjective.IsMandatory && AllMandatoryComplete())
        {
            EndLevel(true, "All mandatory objectives were completed");
        }
    }

    private void ObjectiveFailed(IObjective failedObjective)
    {
        if (failedObjective.IsMandatory)
        {
            EndLevel(false, DebugTools.Bold("Failed mandatory objective: ") + failedObjective.ObjectiveName);
        }
    }

    public bool AllMandatoryComplete() =>
        _allObjectives
            .Where(objective => objective.IsMandatory)
            .All(objective => objective.IsComplete);

    public void EndLevel(bool playerWon, string reason)
    {
        // After a death or a first win or loss, later objective events end nothing.
        if (!IsLevelActive) return;

        IsLevelActive = false;

        // Rounds to milliseconds, for example 12.34567 s becomes 12.346 s.
        float time = Mathf.Round(LevelTime * 1000f) / 1000f;
        // Only a won level's time can be a best time.
        if (playerWon)
            level.medalSystem.UpdateBestTime(time, false);

        UIManager.GetView<LevelBeatView>().DoShow(new LevelBeatView.ShowArgs(playerWon, time, level));
    }

    private List<IObjective> FindAllObjectives()
    {
        return GetComponentsInChildren<IObjective>().ToList();
    }

    public List<IObjective> GetLoadedObjectives() =>
        _allObjectives;

    private void OnDrawGizmosSelected()
    {
        // Scans again here because Awake has not run when gizmos are drawn outside play mode.
        _allObjectives = FindAllObjectives();
        foreach (var objective in _allObjectives)
        {
            objective.CollectiveGizmosDraw(this);
        }
    }
}
