/*
 * Enemy health that uses the base HealthSystem behaviour unchanged.
 */
using UnityEngine;

public class EnemyHealthSystem : HealthSystem
{
}
