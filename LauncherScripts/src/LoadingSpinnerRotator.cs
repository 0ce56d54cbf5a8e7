/*
 * Spins its object about its local Z axis at rotationSpeed degrees per second, independent of
 * frame rate.
 */
using UnityEngine;

public class LoadingSpinnerRotator : MonoBehaviour
{
    public float rotationSpeed = 180f;
    void Update()
    {
      transform.Rotate(Vector3.forward, rotationSpeed * Time.deltaTime);
    }
}
