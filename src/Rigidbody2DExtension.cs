/*
 * Extension methods that push a Rigidbody2D away from a point, with force falling off linearly
 * with distance. The second overload also adds an upward push that does not depend on distance.
 */
using UnityEngine;

public static class Rigidbody2DExtension {
     public static void AddExplosionForce (this Rigidbody2D body, float explosionForce, Vector3 explosionPosition, float explosionRadius)
     {
         var dir = (body.transform.position - explosionPosition);
         // Example: radius 10 and distance 4 give 1 - 0.4 = 0.6 of the force; a body exactly at
         // the center gets a zero direction and no push.
         float wearoff = 1 - (dir.magnitude / explosionRadius);
         body.AddForce(dir.normalized * explosionForce * wearoff);
     }
     public static void AddExplosionForce (this Rigidbody2D body, float explosionForce, Vector3 explosionPosition, float explosionRadius, float upliftModifier)
     {
         var dir = (body.transform.position - explosionPosition);
         float wearoff = 1 - (dir.magnitude / explosionRadius);
         Vector3 baseForce = dir.normalized * explosionForce * wearoff;
         body.AddForce(baseForce);
         // Example: modifier 2 and radius 10 give 0.8 of explosionForce straight up.
         float upliftWearoff = 1 - upliftModifier / explosionRadius;
         Vector3 upliftForce = Vector2.up * explosionForce * upliftWearoff;
         body.AddForce(upliftForce);
     }
}
