/*
 * Applies a radial blast around this object. Explode gathers every 2D collider inside
 * explosionRadius and pushes each one that has a Rigidbody2D. It then computes damage that falls
 * off with distance through the damageDissapation curve, and passes that damage to the component
 * matching the collider's tag. Start fires the blast automatically unless explodeOnStart is
 * cleared, in which case another script must call Explode.
 */
using UnityEngine;
using System.Collections.Generic;

public class Explosion : MonoBehaviour
{
    public bool explodeOnStart = true;
    public int explosionForce = 25000;
    public int explosionRadius = 10;
    public int damage = 50;
    public AnimationCurve damageDissapation;

    static Dictionary<string, int> hits;

    void Start()
    {
        if (explodeOnStart)
            Explode();
    }

    public void Explode()
    {
        Collider2D[] objects = Physics2D.OverlapCircleAll(transform.position, explosionRadius);
        foreach (Collider2D collider in objects)
        {
            // The push is applied before the damage check, so objects are still shoved when their
            // computed damage is zero.
            if (collider.GetComponent<Rigidbody2D>() != null)
                collider.attachedRigidbody.AddExplosionForce(explosionForce, transform.position, explosionRadius);
            // The curve is sampled at distance divided by radius, and its value is the fraction of
            // damage removed. For example, with damage 50 at 5 of 10 units, the curve is read at
            // 0.5; a result of 0.4 gives 50 - 20 = 30. The cast truncates, and curve values of 1
            // or more give nothing.
            int damageDone = (int)(damage - (damageDissapation.Evaluate(Vector2.Distance(transform.position, collider.transform.position) / explosionRadius) * damage));
            if (damageDone <= 0)
                continue;
            // Tags not listed here get only the push.
            switch (collider.tag)
            {
                case "Enemy":
                    collider.GetComponent<Enemy>().Damage(damageDone);
                    break;
                case "Boss":
                    // Bosses and destroyables take 25% more. For example, 30 becomes 37.5 and
                    // truncates to 37.
                    collider.GetComponent<Boss>().Damage((int)(damageDone * 1.25f));
                    break;
                case "DeadBoss":
                    // A dead boss ignores the amount: any positive damage starts its Die
                    // coroutine, hosted on this component.
                    StartCoroutine(collider.GetComponent<DeadBoss>().Die(true));
                    break;
                case "EnemyBullet":
                    collider.GetComponent<EnemyBullet>().Die();
                    break;
                case "Destroyable":
                    collider.GetComponent<Destroyable>().Damage((int)(damageDone * 1.25f));
                    break;
                case "Head":
                    // Head colliders hand damage to their parent, using Enemy if the parent has
                    // one and Boss otherwise. The damage is scaled by that target's
                    // headshotMultiplier, and its headshot sound is played.
                    if (collider.transform.parent.GetComponent<Enemy>() != null)
                    {
                        Debug.Log("Headshot Enemy");
                        collider.gameObject.transform.parent.GetComponent<Enemy>().Damage(damageDone * collider.gameObject.transform.parent.GetComponent<Enemy>().headshotMultiplier);
                        collider.gameObject.transform.parent.GetComponent<Enemy>().PlaySound(collider.gameObject.transform.parent.GetComponent<Enemy>().headShotSound);
                    }
                    else
                    {
                        Debug.Log("Headshot Boss");
                        collider.gameObject.transform.parent.GetComponent<Boss>().Damage(damageDone * collider.gameObject.transform.parent.GetComponent<Boss>().headshotMultiplier);
                        collider.gameObject.transform.parent.GetComponent<Boss>().PlaySound(collider.gameObject.transform.parent.GetComponent<Boss>().headShotSound);
                    }
                    break;
                case "Player":
                    collider.GetComponent<Player2D>().Damage(damageDone);
                    break;
            }
        }
    }
}
