using UnityEngine;

[RequireComponent(typeof(HealthBar))]
[RequireComponent(typeof(AudioSource))]
public class Boss : Entity
{
    private AudioSource audioSource; // Audio source for sound effects

    public int headshotMultiplier = 20; // Base amount of damage a headshot does + regular damage
    public AudioClip headShotSound; // Sound to play when player does a headshot

    public new void Start()
    {
        audioSource = GetComponent<AudioSource>();
        if (!dead)
        {
            GameManager.control.bosses++; // Count the boss in, doors that require a dead boss stay shut
        }
        base.Start();
    }

    public override void Die()
    {
        if (!dead)
        {
            GameManager.control.bosses--; // Count the boss out only once
        }
        dead = true;
    }

    private void OnDestroy()
    {
        Die(); // A boss that leaves alive, with its scene or replaced on load, is counted out too
    }

    public void PlaySound(AudioClip sound)
    {
        audioSource.pitch = Random.Range(0.8f, 1.2f); // Randomise pitch so sounds don't sound repetative
        audioSource.clip = sound;
        audioSource.Play(); // Play sound
    }
}
