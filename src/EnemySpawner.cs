using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    public int id; // Enemy prerfab index
    public int cooldown; // Will make enemies do investigate first
    public int healthMultiplier = 1; // Health multplier for the enemy spawned
    public int damageMultiplier = 1; // Damage multplier for the enemy spawned
    public int speedMultiplier = 1; // Speed multplier for the enemy spawned
    public GameObject spawnPrefab; // Prefab to spawn as well with this entity spawner

    public void Spawn(int _id=-1)
    {
        if(_id == -1) {_id = id; } // Set id if parameter is not passed through
        var entity = Instantiate(GameManager.control.enemyPrefabs[_id], transform.position, Quaternion.identity).GetComponent<Enemy>(); // Instantiate enemy
        if (spawnPrefab) // Instantiate spawn prefab if there is one
        {
            Instantiate(spawnPrefab, transform.position, Quaternion.identity);
        }
        entity.cooldown = cooldown;
        entity.health *= healthMultiplier;
        entity.damage *= damageMultiplier;
        entity.speed *= speedMultiplier;
    }
}
