/*
 * Predicts a projectile's arc under Physics2D.gravity and writes it into a LineRenderer. Each step
 * moves segmentScale world units along the current velocity and adds gravity for that step's time.
 * The next point is stored when a raycast over that step hits nothing in mask; a hit ends the line there.
 */
using UnityEngine;

public class TrajectorySimulation : MonoBehaviour
{
    /// <summary>
    /// segmentCount must be at least 1. Example: dir (1,0), velocity 10, mass 1 and deltaTime 0.02
    /// give (0.2,0); with segmentScale 1, segTime is 5, so gravity adds (0,-49.05) before the first
    /// point.
    /// </summary>
    public static void PhysicsCast(Vector2 pos, Vector2 dir, float velocity, LineRenderer sightLine, int segmentCount, LayerMask mask, float mass = 1, float segmentScale = 1)
    {
        var segments = new Vector2[segmentCount];
        // The first line point is wherever the player's cannon, eye, etc is
        segments[0] = pos;
        // The initial velocity
        var segVelocity = dir * velocity / mass * Time.deltaTime;
        
        // Go through the predicted path
        for (int i = 1; i < segmentCount; i++)
        {
            // Time it takes to traverse one segment of length segScale (careful if velocity is zero)
            var segTime = (segVelocity.sqrMagnitude != 0) ? segmentScale / segVelocity.magnitude : 0;
            
            // Add velocity from gravity
            segVelocity += Physics2D.gravity * mass * segTime;

            // Check to see if we're going to hit a physics object
            var hit = Physics2D.Raycast(segments[i - 1], segVelocity, segmentScale, mask);
            if (hit.collider == null)
            {
                // We didn't hit anything, store the next point
                segments[i] = segments[i - 1] + segVelocity * segTime;
            }
            else
            {
                // We hit something: the line ends at the hit point
                segments[i] = hit.point;
                segmentCount = i + 1;
                break;
            }
        }

        // Set the array of positions
        sightLine.positionCount = segmentCount;
        for (int i = 0; i < segmentCount; i++)
        {
            sightLine.SetPosition(i, segments[i]);
        }
    }
}
