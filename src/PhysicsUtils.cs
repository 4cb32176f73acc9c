/*
 * Static geometry helpers: an exact ray-sphere entry test, a rougher test for a thick ray against
 * a sphere, and a component lookup that searches child objects too.
 */
using Unity.Mathematics;
using UnityEngine;

public class PhysicsUtils
{
    //https://stackoverflow.com/questions/18498417/ray-sphere-intersection-in-monogame-c-sharp
    public static bool RaySphereIntersection(in float3 rayOrigin, in float3 rayDir, in float3 spherePos, in float sphereRad, out float3 hit, out float t)
    {
        hit = new float3(0,0,0);
        t = 0;

        float3 segment = spherePos - rayOrigin;
        float l = math.dot(segment, rayDir);


        if (l < 0)
        {
            return false; // sphere is behind the ray
        }

        float lsqr = math.lengthsq(segment);
        // m is the distance from the sphere centre to the ray's line; clamping at zero keeps
        // rounding from taking the square root of a negative.
        float m = math.sqrt(math.max(0f, lsqr - l * l));

        if(m < 0 || m > sphereRad)
        {
            return false;
        }

        // Example: origin at zero, direction (0,0,1), sphere at (0,0,10) with radius 2 gives l=10,
        // m=0, q=2, so t=8 and hit is (0,0,8).
        float q = math.sqrt(sphereRad * sphereRad - m * m);
        float distance = l - q;

        t = distance;
        hit = rayOrigin + (distance * rayDir);

        return true;
    }

    public static bool SphereCastIntersection(in float3 rayOrigin, in float3 rayDir, in float raySphereSize, in float3 spherePos, in float sphereRad, out float3 hit, out float t)
    {
        //technicly not a true sphere cast. but realy fucking good enough

        //idk why this is here lol
        float3 rayDirection = math.normalize(rayDir);
        // hit is the point on the line nearest the sphere centre, not a surface point, and t goes
        // negative for a sphere behind the origin.
        hit = rayOrigin + rayDirection * math.dot(spherePos - rayOrigin, rayDirection);
        t = math.dot(spherePos - rayOrigin, rayDirection);

        return math.length(hit - spherePos) < sphereRad + raySphereSize;
    }

    public static bool TryGetComponent<T>(GameObject obj, out T comp)
    {
        // The object itself is searched first, then its children.
        comp = obj.GetComponentInChildren<T>();

        return comp != null;
    }
}
