using System;
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Level
{
    public class OrbitCam : MonoBehaviour
    {
        public Controls inputs;
        public Vector3 target;
        Vector2 pointer;

        public float rotationSpeed = 5f;
        public float moveSpeed = 2f;

        // camera angle will start at a 45deg up angle
        Vector2 angle = new Vector2(45, 45);


        // camera distance between player
        public float minDistance = 2f;
        public float maxDistance = 20f;
        public float currentDistance = 2f;
        public float zoomSpeed = 1f;

        bool doPanning;
        bool doMove;

        private void Awake()
        {
            inputs = new Controls();
            inputs.Enable();

            inputs.CameraControlls.MouseScrolle.performed += action => {
                Zoom(action.ReadValue<float>());
            };
            inputs.CameraControlls.PanCamera.started += action => {
                // Panning is active only while the pan input is held.
                doPanning = true;
            };
            inputs.CameraControlls.PanCamera.canceled += action => {
                doPanning = false;
            };
            inputs.CameraControlls.MouseDelta.performed += action => {
                pointer = action.ReadValue<Vector2>();
            };
            inputs.CameraControlls.MoveCamera.performed += action => {
                moveDir = action.ReadValue<Vector2>();
                doMove = true;
            };
            inputs.CameraControlls.MoveCamera.canceled += action => {
                moveDir = action.ReadValue<Vector2>();
                doMove = false;
            };
        }

        void OnDisable()
        {
            inputs.Disable();
        }
        private void OnEnable()
        {
            inputs.Enable();
        }

        void Zoom(float dir)
        {
            // The step scales with ln(distance), so zooming is faster far out: ln 20 ≈ 3.0 against
            // ln 2 ≈ 0.69. With the default minDistance of 2 the log stays positive.
            currentDistance -= dir * Mathf.Log(currentDistance) * zoomSpeed * Time.deltaTime;
            currentDistance = Mathf.Clamp(currentDistance, minDistance, maxDistance);
        }

        // Handle Camera orbiting around the player
        void PanCamera()
        {
            // x drives yaw and y drives pitch.
            angle += pointer * rotationSpeed;

            // ensure camera is never upside down 
            angle.y = Mathf.Clamp(angle.y, -89, 89);

            // Cleared so a single mouse delta is not reapplied on later frames when no new
            // movement arrives.
            pointer = default;
        }

        Vector2 moveDir;
        /// <summary>
        /// Speed scales with currentDistance, so at 10 units out the target moves 5x as fast as at
        /// 2. The direction is normalized, so diagonals are no faster.
        /// </summary>
        void MoveCameraTarget()
        {
            // Forward and right are flattened onto the ground plane so movement stays horizontal.
            // The ±89 pitch clamp keeps the flattened vectors from collapsing to zero.
            Vector3 flatForward = new Vector3(
                transform.forward.x,
                0f,
                transform.forward.z).normalized;

            Vector3 flatRight = new Vector3(
                transform.right.x,
                0f,
                transform.right.z).normalized;

            
                // Apply movement
            // Move on x, z by W, A, S, D
            target += (flatForward * moveDir.y + flatRight * moveDir.x).normalized * (moveSpeed * currentDistance * Time.deltaTime);
        }

        /// <summary>
        /// Provide the Camera Object with a target to orbit. The target can be changed at anytime
        /// ensuring camera reposition to target location
        /// </summary>
        /// <param name="target">target transform</param>
        public void Target(Transform target)
        {
            this.target = target.position;
        }

        // Update is called once per frame
        void Update()
        {
            if (doPanning)
            {
                PanCamera();
            }

            if (doMove)
            {
                MoveCameraTarget();
            }

            // The offset sits behind the target on -Z, then is rotated by pitch (angle.y) and yaw
            // (angle.x).
            Vector3 offset = new Vector3(0.0f, 0.0f, -currentDistance);
            Quaternion rotation = Quaternion.Euler(angle.y, angle.x, 0.0f);
            transform.position = target + rotation * offset;

            // make camera always point at target
            transform.LookAt(target);
        }
    }
}
