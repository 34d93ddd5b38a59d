/*
 * In-game HUD that, on each show, finds the Player and LevelObjectives objects by name and passes
 * them to its health, shuriken, timer and objective widgets before it becomes active.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDView : AView
{
    public HealthPointsUI hpUI;
    public ShurikenCountUI shurikenUI;
    public TimerUI timerUI;
    public ObjectivesUI objsUI;
    
    protected override Button CancelButton => null;
    
    public override void Initialize()
    {
    }

    public override void DoShow(object args)
    {
        var player = GameObject.Find("Player");
        var objectives = GameObject.Find("LevelObjectives");

        hpUI.Initialize(player);
        shurikenUI.Initialize(player);
        timerUI.Initialize(objectives);
        objsUI.Initialize(objectives);
        
        
        base.DoShow(args);
    }
}
