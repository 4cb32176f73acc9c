/*
 * Computes the normalized direction in which to fire a projectile of fixed speed from a fixed
 * point so that it meets a target moving at constant velocity. Each overload solves
 * |targetRelative + targetVelocity·t| = projectileSpeed·t for the earliest positive time t and
 * aims at where the target will be then. The Rigidbody overload forwards to the Vector3 overload.
 * The float3 overload repeats the math with Unity.Mathematics types, reports success as a bool and
 * also returns the aim point, which it can scale with a lead factor.
 */
using Swarm;
using Unity.Mathematics;
using UnityEngine;

namespace Legacy
{
    public static class Interceptor
    {
        /// <summary>
        /// Returns the normalized direction the turret should be pointed in, to hit a moving target.
        /// https://en.wikipedia.org/wiki/Lead_pursuit
        /// </summary>
        /// <param name="origin">Position of the turret</param>
        /// <param name="projectileSpeed">Projectile Speed</param>
        /// <param name="target">Rigidbody of the target</param>
        public static Vector3 intercept(
            Vector3 origin,
            float projectileSpeed,
            Rigidbody target)
        {
            return intercept(origin, projectileSpeed, target.transform.position, target.velocity);
        }
        public static Vector3 intercept(
            Vector3 origin,
            float projectileSpeed,
            Vector3 targetPos,
            Vector3 targetVelocity)
        {
            Vector3 targetRelative = targetPos - origin;

            // Squaring the meeting condition gives a·t² + b·t + c = 0 with these coefficients. For
            // example, with origin at zero, a stationary target at (10,0,0) and speed 5: a=-25,
            // b=0, c=100.
            float a = Vector3.Dot(targetVelocity, targetVelocity) - projectileSpeed * projectileSpeed;
            float b = 2 * Vector3.Dot(targetRelative, targetVelocity);
            float c = Vector3.Dot(targetRelative, targetRelative);

            float determinant = b * b - 4 * a * c;
            // A negative discriminant means the projectile can never reach the target, so the zero
            // vector stands for no solution.
            if (determinant < 0) return new Vector3();

            determinant = Mathf.Sqrt(determinant);

            // Continuing the example: the square root is 100, so t1=-2 and t2=2.
            float t1 = (-b + determinant) / (2 * a);
            float t2 = (-b - determinant) / (2 * a);

            float t = 0;

            // The earliest positive root is kept, so the example gives t=2 and an aim of (1,0,0).
            // Roots that are exactly zero, or both negative, fall through to the no-solution
            // branch.
            if (t1 > 0 && t2 > 0)
                t = Mathf.Min(t1, t2);
            else if (t1 > 0 && t2 < 0)
                t = t1;
            else if (t1 < 0 && t2 > 0)
                t = t2;
            else
                return new Vector3();

            // The target's predicted position at time t, relative to the origin, is the aim
            // vector.
            Vector3 result = (targetPos + targetVelocity * t) - origin;
            return result.normalized;
        }

        public static bool intercept(
            float3 origin,
            float projectileSpeed,
            float3 targetPos,
            float3 targetVelocity,
            out float3 foundDir,
            out float3 foundPosition,
            float leadOffestFactor = 1)
        {
            // Out parameters must be assigned before any early return, so failures report zero
            // vectors.
            foundPosition = new float3();
            foundDir = new float3();


            float3 targetRelative = targetPos - origin;

            float a = math.dot(targetVelocity, targetVelocity) - projectileSpeed * projectileSpeed;
            float b = 2 * math.dot(targetRelative, targetVelocity);
            float c = math.dot(targetRelative, targetRelative);

            float determinant = b * b - 4 * a * c;
            if (determinant < 0) return false;

            determinant = math.sqrt(determinant);

            float t1 = (-b + determinant) / (2 * a);
            float t2 = (-b - determinant) / (2 * a);



            float t = 0;

            if (t1 > 0 && t2 > 0)
                t = math.min(t1, t2);
            else if (t1 > 0 && t2 < 0)
                t = t1;
            else if (t1 < 0 && t2 > 0)
                t = t2;
            else
                return false;


            // leadOffestFactor scales only the lead displacement, not t. A factor of 1 aims at the
            // exact intercept and 0 aims at the target's current position. foundPosition receives
            // this scaled point.
            float3 result = (targetPos + targetVelocity * t * leadOffestFactor);

            float3 dir = math.normalize(result - origin);
            foundDir = dir;
            foundPosition = result;

            return true;
        }
    }
}
