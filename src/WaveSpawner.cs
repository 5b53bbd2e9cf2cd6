/*
 * Runs endless waves. When GameManager reports no enemies and no countdown is running, Wave counts
 * down min(2*wave, 15) seconds on the GUI timer. Spawn then places currentWave enemies at random
 * child EnemySpawners within 25 units of the player (at any of them when none is that near; with no
 * spawners nothing is placed), and the wave number rises.
 */
using System.Collections;
using UnityEngine;

public class WaveSpawner : MonoBehaviour
{
    EnemySpawner[] spawners;
    public int currentWave = 0;
    public int wait = 0;

    void Start()
    {
        spawners = GetComponentsInChildren<EnemySpawner>();
        GameManager.endlessSpawner = this;
    }

    // Update is called once per frame
    void Update()
    {
        if(GameManager.control.enemies <= 0 && wait <= 0)
        {
            StartCoroutine(Wave());
        }
    }

    public IEnumerator Wave()
    {
        // Wave 0 has no countdown and spawns nothing, so it only advances to wave 1, whose
        // countdown is 2 s; from wave 8 on the countdown stays at 15.
        wait = Mathf.Clamp(currentWave * 2, 0, 15);
        while(wait > 0)
        {
            GameManager.gui.UpdateTimer("["+wait+"]", ""+currentWave);
            yield return new WaitForSeconds(1);
            wait--;
        }

        Spawn();
        currentWave++;
    }

    void Spawn()
    {
        int count = spawners.Length;
        bool near = System.Array.Exists(spawners, s => Vector3.Distance(s.transform.position, GameManager.control.player.transform.position) < 25);
        for(int i = 0; i < currentWave && count > 0; i++)
        {
            int r = Random.Range(0, count);
            if(!near || Vector3.Distance(spawners[r].transform.position, GameManager.control.player.transform.position) < 25)
            {
                // The enemy index runs from 0 to currentWave/2 - 1, clamped to the prefab list;
                // wave 5 picks 0 or 1.
                spawners[r].Spawn(Mathf.Clamp(Random.Range(0, currentWave/2), 0, GameManager.control.enemyPrefabs.Length - 1));
            } else
            {
                i--;
            }
        }
        GameManager.gui.UpdateTimer(string.Empty, ""+currentWave);
    }
}
