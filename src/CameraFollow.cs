using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Keeps the camera at a fixed Euler angle and eases its position toward a point behind the target;
/// mouse scroll zooms by changing field of view, not distance.
/// </summary>
[DisallowMultipleComponent]
public class CameraFollow : MonoBehaviour
{
    public Transform target;

    public float pitch; // X axis rotation
    public float yaw;   // Y axis rotation
    public float roll;  // Z axis rotation

    public float distance; // Distance from target along the camera's back direction

    public float smoothSpeed; // position lerp speed

    public float zoomSpeed;   // mouse wheel sensitivity
    public float minFOV;      // zoom in
    public float maxFOV;      // zoom out

    private Camera cameraComponent;

    void Awake()
    {
        cameraComponent = GetComponent<Camera>();
        // Falls back to the main camera when this object has no Camera, so orientation and zoom
        // settings may then apply to a different object than the one being moved.
        if (!cameraComponent)
        {
            cameraComponent = Camera.main;
        }

        // Defaults if inspector values not set
        // A zero inspector value is treated as unset, so a deliberate zero pitch cannot be kept;
        // it becomes 45.
        if (pitch == 0f) pitch = 45f;
        if (yaw == 0f) yaw = 0f;
        if (roll == 0f) roll = 0f;
        if (distance <= 0f) distance = 32f;

        if (smoothSpeed <= 0f) smoothSpeed = 5f;
        if (zoomSpeed <= 0f) zoomSpeed = 10f;
        if (minFOV <= 0f) minFOV = 35f;
        if (maxFOV <= 0f) maxFOV = 45f;

        // Ensure perspective camera settings
        cameraComponent.orthographic = false;
        cameraComponent.nearClipPlane = 0.1f;
        cameraComponent.farClipPlane = 500f;
        // Starts midway between the limits, 40 with the defaults of 35 and 45.
        cameraComponent.fieldOfView = Mathf.Clamp((minFOV + maxFOV) * 0.5f, minFOV, maxFOV);

        // Initial orientation and position
        transform.rotation = Quaternion.Euler(pitch, yaw, roll);
        if (target != null)
        {
            // Snaps to the follow position at startup so the first frames do not lerp in from the
            // scene origin.
            transform.position = target.position - transform.forward * distance;
        }
    }

    void LateUpdate()
    {
        if (!cameraComponent)
        {
            return;
        }

        // Maintain fixed rotation every frame
        transform.rotation = Quaternion.Euler(pitch, yaw, roll);

        // Position = target - forward * distance
        if (target != null)
        {
            Vector3 desiredPosition = target.position - transform.forward * distance;
            // The factor scales with frame time, so the camera closes a share of the gap per
            // frame: at 5 and 60 fps about 8% of it, never quite reaching a moving target.
            transform.position = Vector3.Lerp(
                transform.position,
                desiredPosition,
                smoothSpeed * Time.deltaTime
            );
        }

        // Zoom via mouse scroll -> adjust FOV within [minFOV, maxFOV]
        if (Mouse.current != null)
        {
            float scroll = Mouse.current.scroll.ReadValue().y;
            // Ignores tiny scroll noise so the field of view only changes on a real wheel step.
            if (Mathf.Abs(scroll) > 0.01f)
            {
                // Scrolling up narrows the view; each unit of scroll changes it by zoomSpeed *
                // 0.1, 1 degree with the default of 10.
                cameraComponent.fieldOfView = Mathf.Clamp(
                    cameraComponent.fieldOfView - scroll * (zoomSpeed * 0.1f),
                    minFOV,
                    maxFOV
                );
            }
        }
    }

    // Assigns the follow target at runtime
    public void SetTarget(Transform targetTransform)
    {
        target = targetTransform;
    }
}
