/*
 * Placeholder enemy for testing. Any trigger contact while its EnemyHealthSystem reports alive
 * deals 100 damage, and the death event tints its sprite translucent magenta (alpha 0.3).
 */
using UnityEngine;

public class ObjectiveTest : MonoBehaviour
{
    private EnemyHealthSystem enemyHealthSystem;

    private SpriteRenderer spriteRenderer;

    void Awake()
    {
        enemyHealthSystem = GetComponent<EnemyHealthSystem>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        enemyHealthSystem.OnDeathEvent += OnDeath;
    }

    public void OnDeath()
    {
        spriteRenderer.color = new Color(1f, 0f, 0.5f, 0.3f);
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (enemyHealthSystem.IsAlive)
        {
            Debug.Log("Killed placeholder enemy");
            enemyHealthSystem.DealDamage(100);
        } 
    }
}
