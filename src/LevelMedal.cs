/*
 * Pairs a medal with its time limit, and prints as the medal asset's object name.
 */
using System;

[Serializable]
public class LevelMedal
{
    public Medal medal;
    public float time;
    public override string ToString() => medal.name;
}
