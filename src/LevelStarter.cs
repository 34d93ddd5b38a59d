/*
 * Starts the level on the first frame any listed input action triggers, then stops polling. Each
 * action triggered in that frame calls StartLevel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class LevelStarter : MonoBehaviour
{

    public List<InputActionReference> startActions;
    public LevelObjectives level;
    public bool isChecking = false;
    void Start()
    {
        isChecking = true;
    }

    void Update()
    {
        if (!isChecking) return;

        foreach (var action in startActions)
        {
            if (action.action.triggered)
            {
                level.StartLevel();
                isChecking = false;
            }

        }
        
    }
}
