/*
 * Pins an object's local position and chosen rotation axes to their values at Awake. Because it
 * runs in LateUpdate, it undoes changes made by Update code that frame. By default Y and Z
 * rotation and position are held while X rotation stays free.
 */
using UnityEngine;

public class StaticLocation : MonoBehaviour
{
    public bool LockRotationZ = true;
    public bool LockRotationY = true;
    public bool LockRotationX = false;
    public bool LockPosition = true;

    private Vector3 _position;
    private Vector3 _rotation;

    void Awake()
    {
        _rotation = transform.localEulerAngles;
        _position = transform.localPosition;
    }

    void LateUpdate()
    {
        Vector3 rotation = transform.localEulerAngles;
        if (LockRotationY)
        {
            rotation.y = _rotation.y;
        }

        if (LockRotationZ)
        {
            rotation.z = _rotation.z;
        }

        if(LockRotationX)
        {
            rotation.x = _rotation.x;
        }

        transform.localEulerAngles = rotation;

        if (LockPosition)
        {
            transform.localPosition = _position;
        }

    }
}
