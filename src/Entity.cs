using UnityEngine;

[RequireComponent(typeof(HealthBar))]
public class Entity : ObjectPos
{
    public int health; // Health of the entity
    public bool dead; // If the entity is dead or not

    public new void Start()
    {
        base.Start();
    }

    public void Damage(int amount)
    {
        health -= amount; // Lower health
        if (health <= 0)
        {
            GetComponent<HealthBar>().healthDisplay = 0;
            Die(); // Die if death
        }
        else
        {
            GetComponent<HealthBar>().healthDisplay = health * 0.01f; // Update the healthbar
        }
    }

    public virtual void Die()
    {
        Debug.Log("Die");
    }

    /// <summary>
    /// Load Entity
    /// </summary>
    public override void Load(ObjectData dataToLoad)
    {
        EntityData data = (EntityData)dataToLoad;
        health = data.health;
        dead = data.dead;
        base.Load(dataToLoad);
    }

    /// <summary>
    /// Save Entity
    /// </summary>
    public override ObjectData Save(ObjectData dataToUse)
    {
        EntityData data = (EntityData)base.Save(dataToUse);
        data.health = health;
        data.dead = dead;
        return data;
    }
}
