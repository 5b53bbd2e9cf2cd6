/*
 * Moves a player-fired bullet and resolves what it hits. Each physics step, FixedUpdate casts a
 * 0.1-unit ray ahead; if that misses, it casts a line from the previous step's position, so hits
 * skipped between steps still count. CheckCollisions then pushes bodies, spawns effects and
 * applies damage chosen by the collider's tag. After a hit the bullet either carries on, up to the
 * gun's continue limit, or hides and removes itself. Gun stats and effect prefabs come from the
 * player's Player2D, fetched in Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bullet : MonoBehaviour {

    Player2D player;
    /// <summary>
    /// Position at the end of the previous physics step; the linecast from here to the current
    /// position covers the path travelled in between.
    /// </summary>
    Vector3 lastPos;

    int continues;

    public GameObject hitPrefab;
    /// <summary>
    /// Points at this bullet's own live object, so the Untouchable case clones the bullet as it
    /// currently is.
    /// </summary>
    GameObject selfPrefab;
    static Dictionary<string, int> bd;

    void Start() {

        selfPrefab = gameObject;

        player = GameManager.control.player.GetComponent<Player2D>();
        lastPos = transform.position;
    }

    void FixedUpdate() {

        RaycastHit2D hit = Physics2D.Raycast(transform.position, transform.forward, 0.1f, player.layerMask);

        Debug.DrawRay(transform.position, transform.forward * 0.1f, Color.white);

        if (hit.collider != null) {

            CheckCollisions(hit);

            // A hit lets the bullet continue only when the chance roll succeeds and the limit is
            // not reached. With maxContinues 2, the third hit always stops it whatever the roll.
            if (GameManager.Chance(player.gun.continueChance) && continues < player.gun.maxContinues) {
                continues++;
            } else {
                GetComponent<SpriteRenderer>().color = Color.clear;
                GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                GetComponent<Rigidbody2D>().gravityScale = 0;

                // The object stays for one more second while this component is removed at once, so
                // no further steps run on the invisible, motionless bullet.
                Destroy(gameObject, 1f);
                Destroy(this);
                return;
            }

        } else {

            hit = Physics2D.Linecast(lastPos, transform.position, player.layerMask);
            Debug.DrawLine(lastPos, transform.position, Color.white);

            if (hit.collider != null) {

                CheckCollisions(hit);

                if (GameManager.Chance(player.gun.continueChance) && continues < player.gun.maxContinues) {
                    continues++;
                } else {
                    GetComponent<SpriteRenderer>().color = Color.clear;
                    GetComponent<TrailRenderer>().minVertexDistance = 10;
                    GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    GetComponent<Rigidbody2D>().gravityScale = 0;

                    Destroy(gameObject, 1f);
                    Destroy(this);
                    return;
                }
            }

        }

        // Only reached when the bullet survives. After a hit, CheckCollisions has moved it to the
        // hit point, so the next segment starts there.
        lastPos = transform.position;
    }

    void CheckCollisions(RaycastHit2D hit) {
        if (hit.collider.GetComponent<Rigidbody2D>() != null) {
            // The bullet's velocity is applied as a force at the contact point, so the struck body
            // is pushed and can spin.
            hit.collider.GetComponent<Rigidbody2D>().AddForceAtPosition(GetComponent<Rigidbody2D>().velocity, hit.point);
        }

        Instantiate(player.hitPrefab, hit.point, Quaternion.LookRotation(transform.TransformDirection(Vector3.forward), hit.normal)); //Hit effect
        transform.position = hit.point;

        if (hitPrefab != null)
            Instantiate(hitPrefab, hit.point, Quaternion.LookRotation(transform.TransformDirection(Vector3.forward), hit.normal));

        Debug.DrawLine(player.shot.transform.position, hit.point, Color.green, 2f);

        switch (hit.collider.tag) {
            case "Enemy":
                hit.collider.GetComponent<Enemy>().Damage(player.gun.damage);
                Instantiate(player.enemyHitPrefab, hit.point, Quaternion.LookRotation(transform.TransformDirection(Vector3.forward), hit.normal)); //Hit effect on entity
                break;
            case "Boss":
                // Bosses take a quarter more than the gun's damage, truncated to int: damage 10
                // gives 12.
                hit.collider.GetComponent<Boss>().Damage((int)(player.gun.damage * 1.25f));
                Instantiate(player.enemyHitPrefab, hit.point, Quaternion.LookRotation(transform.TransformDirection(Vector3.forward), hit.normal)); //Hit effect on entity
                break;
            case "DeadBoss":
                hit.collider.GetComponent<DeadBoss>()._Die(true);
                Instantiate(player.enemyHitPrefab, hit.point, Quaternion.LookRotation(transform.TransformDirection(Vector3.forward), hit.normal)); //Hit effect on entity
                break;
            case "EnemyBullet":
                hit.collider.GetComponent<EnemyBullet>().Die();
                break;
            case "Destroyable":
                hit.collider.GetComponent<Destroyable>().Damage((int)(player.gun.damage * 1.25f));
                break;
            case "Head":
                Instantiate(player.enemyHeadshotPrefab, hit.point, transform.rotation);
                // Head colliders sit under their owner. The parent's Enemy is used when present,
                // otherwise its Boss, and each scales damage by its own headshotMultiplier.
                if (hit.collider.transform.parent.GetComponent<Enemy>() != null) {
                    Debug.Log("Headshot Enemy");
                    hit.collider.gameObject.transform.parent.GetComponent<Enemy>().Damage(player.gun.damage * hit.collider.gameObject.transform.parent.GetComponent<Enemy>().headshotMultiplier);
                    hit.collider.gameObject.transform.parent.GetComponent<Enemy>().PlaySound(hit.collider.gameObject.transform.parent.GetComponent<Enemy>().headShotSound);
                } else {
                    Debug.Log("Headshot Boss");
                    hit.collider.gameObject.transform.parent.GetComponent<Boss>().Damage(player.gun.damage * hit.collider.gameObject.transform.parent.GetComponent<Boss>().headshotMultiplier);
                    hit.collider.gameObject.transform.parent.GetComponent<Boss>().PlaySound(hit.collider.gameObject.transform.parent.GetComponent<Boss>().headShotSound);
                }
                break;
            case "Untouchable":
                // The Euler angles are reflected about the hit normal and negated to give the new
                // rotation, and a copy of this bullet is fired along it with a fixed relative
                // push.
                transform.rotation = Quaternion.Euler(-Vector3.Reflect(transform.rotation.eulerAngles, hit.normal));
                GameObject newBullet = Instantiate(selfPrefab, transform.position, transform.rotation);
                newBullet.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(-20000, 0), ForceMode2D.Force);
                break;
        }
    }
}
