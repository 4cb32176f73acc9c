using Unity.Mathematics;
using UnityEngine;

public class SimpleRotator : MonoBehaviour
{
    public float rotationSpeed = 1;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Spins about the object's own forward axis, rotationSpeed degrees per second.
        transform.Rotate(transform.worldToLocalMatrix * transform.forward, rotationSpeed * Time.deltaTime);
    }
}
