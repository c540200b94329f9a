/*
 * Moves and turns the camera that carries this component in response to keyboard, mouse-button and
 * wheel input, and every speed and toggle is read live from CameraUiProperties. Bounds passed to
 * UpdateViewBounds and ResetViewToBounds are stored raw. They are converted to scene coordinates
 * as (value - initialWorldOffset) * 0.001, and those coordinates set the world centre, the orbit
 * pivot and the auto-zoom distance. RotateToFace and PanOverPivot either snap the transform or
 * record a start pose and a target pose, which Update interpolates each frame. ResetViewBounds
 * shows the expected order: capture the offset through UpdateViewBounds, then recentre through
 * ResetViewToBounds. Rotate, Pan, PanOverPivot, MoveForward and MoveUp do nothing while
 * MainUI.showContextMenu is true.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CameraRigController : MonoBehaviour
{
    [Header("References")]
    public Transform cameraRig;

    /// <summary>
    /// Each property reads its CameraUiProperties value on every access, so a changed setting
    /// applies to the next input event.
    /// </summary>
    public float elevateSpeedByKey => CameraUiProperties.elevateSpeedByKey.Value;
    public float panNSSpeedByKey => CameraUiProperties.panNSSpeedByKey.Value;
    public float panEWSpeedByKey => CameraUiProperties.panEWSpeedByKey.Value;

    public float EQKeyRotateScalar => CameraUiProperties.EQKeyRotateScalar.Value;

    public float mouse1RotateSpeed => CameraUiProperties.mouse1RotateSpeed.Value;
    public float mouse1xRotateScalar => CameraUiProperties.mouse1xRotateScalar.Value;
    public float mouse1yRotateScalar => CameraUiProperties.mouse1yRotateScalar.Value;
    public bool mouse1FlipY => CameraUiProperties.mouse1FlipY.Value;
    public bool mouse1FlipX => CameraUiProperties.mouse1FlipX.Value;

    public float mouse3PanSpeed => CameraUiProperties.mouse3PanSpeed.Value;
    public bool mouse3WheelMoveOrRotateTowardCursorEnabled =>
        CameraUiProperties.mouse3WheelMoveOrRotateTowardCursorEnabled.Value;
    public bool mouse3WheelRotateTowardCursor => CameraUiProperties.mouse3WheelRotateTowardCursor.Value;
    public float mouseWheelMoveSpeed => CameraUiProperties.mouseWheelMoveSpeed.Value;
    public float mouseWheelrotateXMoveSpeed => CameraUiProperties.mouseWheelrotateXMoveSpeed.Value;
    public float mouseWheelrotateYMoveSpeed => CameraUiProperties.mouseWheelrotateYMoveSpeed.Value;
    public bool mousewheelinvertRotateDirection => CameraUiProperties.mouseWheelinvertRotateDirection.Value;

    public bool enableTransitionAnimation => CameraUiProperties.enableTransitionAnimation.Value;
    public float transitionDuration => CameraUiProperties.transitionDuration.Value;
    public float transitionPanDuration => CameraUiProperties.transitionDurationPan.Value;

    public float autoZoomBoundsScale => CameraUiProperties.autoZoomBoundsScale.Value;
    /// <summary>
    /// This is true for any transition in progress, including the pan transitions started by
    /// PanOverPivot, not only rotations.
    /// </summary>
    public bool IsRotating => isTransitioning;
    public Camera AssignedCamera;
    /// <summary>
    /// Chooses the divisor Update uses: transitionPanDuration when true, transitionDuration
    /// otherwise.
    /// </summary>
    private bool animateByPan = false;
    /// <summary>
    /// This is the raw minimum bound captured by the first UpdateViewBounds call. It is subtracted
    /// before scaling so scene coordinates start near the origin, and zero means it has not been
    /// captured yet.
    /// </summary>
    private Vector3 initialWorldOffset = Vector3.zero;



    public Vector3 WorldCentrePoint = new Vector3(0f, 0.001f, 0f);  // X is on XAML
    public Vector3 RotatePivotCentrePoint = new Vector3(0f, 0f, 0f);  // X is on XAML

    private bool isTransitioning = false;
    private float transitionElapsed = 0f;
    private Vector3 initialPosition;
    private Quaternion initialRotation;
    private Vector3 targetPosition;
    private Quaternion targetRotation;
    /// <summary>
    /// Raw bounds last given to ResetViewToBounds, before the offset is removed and the 0.001 scale
    /// is applied.
    /// </summary>
    private Vector3 almaWorldMinBound;
    private Vector3 almaWorldMaxBound;

    public void CentreCameraView()
    {
        if (cameraRig == null)
        {
            return;
        }

        Vector3 centre = new Vector3();
        // If either raw y reaches 1000000, the bounds are ignored and the centre falls back to (0,
        // 0.001, 0).
        if (almaWorldMinBound.y < 1000000 && almaWorldMaxBound.y < 1000000)
        {
            // Example: min (0,0,0), max (2000,1000,4000) and a zero offset give the centre (1,
            // 0.5, 2).
            centre = ((almaWorldMaxBound + almaWorldMinBound) * 0.5f - initialWorldOffset) * 0.001f;

        }
        else
        {
            centre.y = 0.001f;
        }

        WorldCentrePoint = centre;
        RotatePivotCentrePoint = centre;
        initialPosition = transform.position;  
        initialRotation = transform.rotation;
        // The target lies at centre + (d, d, -d)/√3 for view distance d, so the camera ends above
        // the model looking down toward the centre.
        RotateToFace(new Vector3(-1, -1, 1).normalized);
    }

    /// <summary>
    /// Returns before storing anything when cameraRig is null, so the bounds also stay unchanged in
    /// that case.
    /// </summary>
    public void ResetViewToBounds(Vector3 lowerBounds, Vector3 upperBounds)
    {
        if (cameraRig == null)
        {
            return;
        }

        almaWorldMinBound = lowerBounds;
        almaWorldMaxBound = upperBounds;

        //Move calls whole rig cause the camera is on that same rig.
        cameraRig.position = new Vector3();
        CentreCameraView();
    }

    /// <summary>
    /// The offset is cleared first so the UpdateViewBounds call below takes its first branch again;
    /// with a zero minimum the offset stays zero.
    /// </summary>
    public void ResetViewBounds()
    {
        initialWorldOffset = Vector3.zero;
        UpdateViewBounds(Vector3.zero, new Vector3(0, 0.001f, 0)); //default replacements if files hasn't any data
         ResetViewToBounds(Vector3.zero, new Vector3(0, 0.001f, 0));
    }



    /// <summary>
    /// The offset and centre are captured only while initialWorldOffset is zero. Example: min
    /// (1000,200,0) and max (3000,600,2000) set the offset to min and the centre to (1, 0.4, 1),
    /// where x and z are half extents but y is the full height. Later calls only echo their inputs
    /// with the current offset.
    /// </summary>
    public (Vector3, Vector3, Vector3) UpdateViewBounds(Vector3 _minBounds, Vector3 _maxBounds)
    {
        if (initialWorldOffset == Vector3.zero && _minBounds.y <= 1000000  && _maxBounds.y <= 1000000)
        {
             initialWorldOffset = _minBounds;
            WorldCentrePoint = (_maxBounds - _minBounds) * 0.5f * 0.001f;
            WorldCentrePoint.y = ((_maxBounds.y - _minBounds.y) * 0.001f);
            RotatePivotCentrePoint = WorldCentrePoint;
        }  else if (initialWorldOffset == Vector3.zero)
        {
            WorldCentrePoint = Vector3.zero;  
            WorldCentrePoint.y = 0.001f;
            RotatePivotCentrePoint = WorldCentrePoint;
        }
        return (_minBounds, _maxBounds, initialWorldOffset);  
    }

    /// <summary>
    /// A rig is always found here, so the null checks in ResetViewToBounds and CentreCameraView
    /// only matter for calls made before Start.
    /// </summary>
    void Start()
    {
        if (cameraRig == null)
            cameraRig = transform.parent != null ? transform.parent : transform;  // Use parent as rig, or self if no parent
        initialPosition = transform.position;
        initialRotation = transform.rotation;
    }

    void Update()
    {
        if (enableTransitionAnimation && isTransitioning) // Animate smoothly by lerping the position and rotation
        {
            // A NaN start or target height cancels the transition and leaves the transform where
            // it is.
            if (float.IsNaN(initialPosition.y) || float.IsNaN(targetPosition.y))
            {
                isTransitioning = false;
                return;
            }
            transitionElapsed += Time.deltaTime;
            // With a duration of 0.5 and 0.25 s elapsed, t = 0.5 and the camera is halfway. A zero
            // duration divides to infinity, clamps to 1 and finishes in one frame.
            float t = Mathf.Clamp01(transitionElapsed / (animateByPan? transitionPanDuration: transitionDuration));
            transform.position = Vector3.Lerp(initialPosition, targetPosition, t);  // Lerp for smooth position change
            transform.rotation = Quaternion.Slerp(initialRotation, targetRotation, t);  // Slerp for smooth rotation change
            // The transition stops only after a frame with t = 1, so the final pose is exactly the
            // target.
            if (t >= 1.0f)
            {
                isTransitioning = false;
            }
        }
    }

    /// <summary>
    /// Resetting first makes keyboard spin always pivot about the world centre and removes the
    /// pivot marker; OnSpin fills only x, so only horizontal turns occur.
    /// </summary>
    public void RotateByKey(Vector2 delta)
    {
        ResetRotationPivotPoint();
        Rotate(delta, EQKeyRotateScalar, EQKeyRotateScalar, RotatePivotCentrePoint);
    }



    /// <summary>
    /// Casts onto a horizontal plane at the mid-height of the scaled bounds, then clamps the hit's
    /// x and z into the scaled box; for example, with scaled x limits 0..2, a hit at x 3.5 becomes
    /// 2. A miss, meaning a parallel ray or a plane behind the ray, resets the pivot and returns
    /// false.
    /// </summary>
    public bool SetRotationPivotPoint(Ray ray)
    {
        float yPos = (((almaWorldMinBound.y + almaWorldMaxBound.y) * 0.5f) - initialWorldOffset.y) * 0.001f;  // 0.001 for converting to ALMA file.
        Plane horizontalPlane = new Plane(Vector3.up, new Vector3(0, yPos, 0));

        if (horizontalPlane.Raycast(ray, out float hitDistance))
        {
            Vector3 worldPoint = ray.GetPoint(hitDistance);
            // Equal bounds make a zero-size box, so there is no area to clamp into.
            if (almaWorldMinBound == almaWorldMaxBound)
            {
                ResetRotationPivotPoint();
                return false;
            }
            var worldMin = (almaWorldMinBound - initialWorldOffset) * 0.001f;
            var worldMax = (almaWorldMaxBound - initialWorldOffset) * 0.001f;
            float newX = Mathf.Clamp(worldPoint.x, worldMin.x, worldMax.x);
            float newZ = Mathf.Clamp(worldPoint.z, worldMin.z, worldMax.z);

            Vector3 clampedPoint = new Vector3(newX, yPos, newZ);

            // True is returned even when the overload below leaves the pivot unchanged because
            // mouse1RotateAtCamera is set.
            SetRotationPivotPoint(clampedPoint);
            return true;
        }
        else
        {
            ResetRotationPivotPoint();
            return false;
        }

    }

    public void ResetRotationPivotPoint()
    {
        RotatePivotCentrePoint = WorldCentrePoint;
        ALMAInstance.GetInstance()?.RemoveRotationPivot();
    }

    public void SetRotationPivotPoint(Vector3 worldPoint)
    {
        // When rotation is set to happen at the camera, the pivot is left unchanged and this call
        // does nothing: a mouse rotation then turns about the camera's own position.
        if (CameraUiProperties.mouse1RotateAtCamera.Value == false)
        {
            RotatePivotCentrePoint = worldPoint;
            ALMAInstance.GetInstance()?.DrawRotationPivotAtScenePoint(worldPoint);
        }
    }


    /// <summary>
    /// Unlike RotateByKey, this keeps any pivot previously set by ray; with mouse1RotateAtCamera
    /// the pivot is the camera itself, so it turns in place.
    /// </summary>
    public void RotateByMouse(Vector2 delta)
    {
        Rotate(delta, mouse1xRotateScalar, mouse1yRotateScalar, CameraUiProperties.mouse1RotateAtCamera.Value ? transform.position : RotatePivotCentrePoint);
    }


    /// <summary>
    /// Degrees per call are delta * mouse1RotateSpeed * scalar; for example, delta.x 2, speed 3 and
    /// scalar 0.5 turn 3° about world up.
    /// </summary>
    void Rotate(Vector2 delta, float xScalar, float yScalar, Vector3 pivot)
    {
        if (MainUI.showContextMenu)
        {
            return;
        }
        // Horizontal rotation around the world's up vector for predictable roll
        Quaternion xRotation = Quaternion.AngleAxis(delta.x * mouse1RotateSpeed * xScalar * (!mouse1FlipX ? 1 : -1), Vector3.up);  // Y-axis rotation

        // Vertical rotation around the camera's local right vector for pitch
        Quaternion yRotation = Quaternion.AngleAxis(-delta.y * mouse1RotateSpeed * yScalar * (mouse1FlipY ? -1 : 1), transform.right);  // X-axis rotation

        // Combine both, apply horizontal first, then vertical
        Quaternion combined = xRotation * yRotation;

        // Rotate around the pivot point
        Vector3 offsetFromPivot = transform.position - pivot;
        // Rotating the pivot offset by the same quaternion as the orientation keeps the pivot at
        // the same spot in view, which produces an orbit; a pivot at the camera gives a zero
        // offset and a pure turn.
        offsetFromPivot = combined * offsetFromPivot;

        // Apply the combined rotation and reposition
        transform.rotation = combined * transform.rotation;
        transform.position = pivot + offsetFromPivot;
    }

    /// <summary>
    /// View distance is the raw bounds diagonal * 0.001 * autoZoomBoundsScale, with a minimum of 1.
    /// For example, a 5000 diagonal at scale 1.5 gives 7.5, and the camera is placed that far back
    /// from the centre along the direction.
    /// </summary>
    public void RotateToFace(Vector3 direction)
    {
        direction.Normalize();

        float viewDistance = 0;
        if (almaWorldMinBound.y < 1000000 && almaWorldMaxBound.y < 1000000)
        {
            viewDistance = Vector3.Distance(almaWorldMinBound, almaWorldMaxBound) * 0.001f * autoZoomBoundsScale;
        }
        // This also covers skipped bounds, where the distance is still 0.
        if (viewDistance < 1)
        {
            viewDistance = 1;
        }

        targetPosition = WorldCentrePoint - direction * viewDistance;
        targetRotation = Quaternion.LookRotation(WorldCentrePoint - targetPosition, Vector3.up);  // Rotate to face target

        if (enableTransitionAnimation)
        {
            initialPosition = transform.position;
            initialRotation = transform.rotation;
            transitionElapsed = 0f;
            animateByPan = false;
            isTransitioning = true;
        }
        else
        {
            transform.position = targetPosition;
            transform.rotation = targetRotation;
            isTransitioning = false;
        }
    }

    /// <summary>
    /// The two key pans differ only in speed: OnForwardBack fills y and OnLeftRight fills x.
    /// </summary>
    public void PanNSByKey(Vector2 delta)
    {
        Pan(delta, panNSSpeedByKey);
    }

    public void PanEWByKey(Vector2 delta)
    {
        Pan(delta, panEWSpeedByKey);
    }

    /// <summary>
    /// Once a pivot has been set away from the world centre, a mouse pan drags toward that pivot
    /// and ignores delta, unless mouse3PanAtCamera is on.
    /// </summary>
    public void PanByMouse(Vector2 delta)
    {
        if (CameraUiProperties.mouse3PanAtCamera.Value == false && RotatePivotCentrePoint != WorldCentrePoint)
        {
            PanOverPivot();
        }
        else
        {
            Pan(delta, mouse3PanSpeed);
        }
    }


    /// <summary>
    /// Forward is the camera's local +X flattened to horizontal, and sideways is up × forward.
    /// delta.x moves along forward, delta.y moves sideways, and both are multiplied by scalar, so
    /// height never changes.
    /// </summary>
    void Pan(Vector2 delta, float scalar)
    {
        if (MainUI.showContextMenu)
        {
            return;
        }

        Vector3 panDirectionFB = transform.rotation * Vector3.right;  // XAML camera faces +X

        // Flattening lets a tilted camera still pan level.
        panDirectionFB.y = 0;
        panDirectionFB.Normalize();

        // Pan left-right relative to the camera's orientation
        Vector3 panDirectionLR = Vector3.Cross(Vector3.up, panDirectionFB).normalized;

        // Combine movement in world space
        Vector3 move = (panDirectionFB * delta.x + panDirectionLR * delta.y) * scalar;

        // Move the camera directly in world space
        transform.position += move;

        Vector3 pos = transform.position;
        transform.position = pos;
    }

    /// <summary>
    /// Shifts the camera horizontally by pivot minus the cursor's hit on the pivot-height plane, so
    /// afterwards the same screen point looks at the pivot. The camera is fetched lazily from this
    /// GameObject, and the method returns if there is none.
    /// </summary>
    private void PanOverPivot()
    {
        if (MainUI.showContextMenu)
        {
            return;
        }

        float yPos = RotatePivotCentrePoint.y;
        if (AssignedCamera == null)
        {
            AssignedCamera = GetComponent<Camera>();
            if (AssignedCamera == null)
            {
                return;
            }
        }
        Ray mouseRay = AssignedCamera.ScreenPointToRay(Input.mousePosition);

        // Define a horizontal plane at the pivot point centre height
        Plane horizontalPlane = new Plane(Vector3.up, new Vector3(0, yPos, 0));

        if (horizontalPlane.Raycast(mouseRay, out float hitDistance))
        {
            Vector3 worldPoint = mouseRay.GetPoint(hitDistance);

            Vector3 offset = RotatePivotCentrePoint - worldPoint;

            offset.y = 0;

            // A move that would end farther than mouse3MaxPanDistance * 0.001 from the pivot is
            // dropped entirely, not shortened.
            if (Vector3.Distance(transform.position + offset, RotatePivotCentrePoint) > CameraUiProperties.mouse3MaxPanDistance.Value * 0.001f)
                return;

            if (enableTransitionAnimation)
            {
                initialPosition = transform.position;
                initialRotation = transform.rotation;
                targetPosition = transform.position + offset;
                // Matching start and target rotations make only the position animate, timed by
                // transitionPanDuration.
                targetRotation = transform.rotation;
                transitionElapsed = 0f;
                isTransitioning = true;
                animateByPan = true;
            }
            else
            {
                transform.position += offset;
                isTransitioning = false;
            }
        }
    }


    /// <summary>
    /// The cursor's off-centre amount, clamped to 0..1, splits the wheel between steering and
    /// forward motion. For example, an offset of (0.3, 0.4) gives a factor of 0.5, so the camera
    /// steers at half strength and moves forward at half speed.
    /// </summary>
    public void MoveForward(float delta, Vector2 cursorOffset)  // Mouse wheel amount with factors
    {
        if (MainUI.showContextMenu)
        {
            return;
        }

        if (Mathf.Approximately(delta, 0f))
            return;

        // With invert on, the sign of delta flips the steering direction; the rotate branch
        // otherwise ignores the size of delta.
        float invertDirection = (mousewheelinvertRotateDirection) ? Mathf.Sign(delta) : 1;
        float remainingSpeedFactor = 1.0f;


        if (mouse3WheelMoveOrRotateTowardCursorEnabled)  // Rotate or move towards cursors
        {
            float offCentreFactor = Mathf.Clamp01(cursorOffset.magnitude);
            remainingSpeedFactor = 1f - offCentreFactor; // Linear interpolationT: 0 means no rotation, 1 means full rotation

            // This threshold means a magnitude above 0.1. Smaller offsets skip steering, but
            // forward speed is still reduced by the factor.
            if (cursorOffset.sqrMagnitude > 0.01f)
            {
                if (mouse3WheelRotateTowardCursor) // Rotation
                {

                    // Horizontal rotation around the world's up vector
                    Quaternion xRotation = Quaternion.AngleAxis(cursorOffset.x * mouseWheelrotateXMoveSpeed * offCentreFactor * invertDirection, Vector3.up);

                    // Vertical rotation around the camera's local right vector
                    Quaternion yRotation = Quaternion.AngleAxis(-cursorOffset.y * mouseWheelrotateYMoveSpeed * offCentreFactor * invertDirection, transform.right);

                    // Combine both, apply horizontal first, then vertical
                    transform.rotation = xRotation * yRotation * transform.rotation;
                }
                else // Move towards mouse cursor
                {
                    Vector3 panOffset = (transform.right * cursorOffset.x + transform.up * cursorOffset.y) * mouseWheelMoveSpeed * offCentreFactor * invertDirection;
                    transform.position += panOffset * delta;
                }
            }
        }
        // Always move along forward direction
        transform.position += transform.forward * delta * mouseWheelMoveSpeed * remainingSpeedFactor;
    }


    /// <summary>
    /// Movement is along world up, regardless of the camera's tilt.
    /// </summary>
    public void MoveUp(float delta)  // elevate
    {
        if (MainUI.showContextMenu)
        {
            return;
        }
        transform.position += Vector3.up * delta * elevateSpeedByKey;
    }

    /// <summary>
    /// Reads the action's float, logs it and passes it unchanged to MoveUp.
    /// </summary>
    internal void OnElevate(InputAction.CallbackContext context)
    {
        // Get the value that is being passed from the action
        float value = context.ReadValue<float>();
        Debug.Log("elevate pressed..." + value.ToString());

        MoveUp(value);
    }

    //method for move camera forward back by keyboard

    internal void OnForwardBack(InputAction.CallbackContext context)
    {
        // Get the value that is being passed from the action
        float value = context.ReadValue<float>();

        PanNSByKey(new Vector2(0, value));

    }

    internal void OnLeftRight(InputAction.CallbackContext context)
    {
        // Get the value that is being passed from the action
        float value = context.ReadValue<float>();
        PanEWByKey(new Vector2(value, 0));

    }
    internal void OnSpin(InputAction.CallbackContext context)
    {
        // Get the value that is being passed from the action
        float value = context.ReadValue<float>();

        RotateByKey(new Vector2(value, 0));

    }
}
