/*
 * Turns Input System actions into control values on the SpacePlaneController and the shoot flag on
 * the ShooterBehaviour of the same object, and drives the main camera and four HUD icons.
 * Callbacks registered in Awake write thrust, rotation and shoot state as actions are performed or
 * canceled. Update then moves the camera and places _cursorPos according to the plane's
 * ControlMode; in TurnTowards it also steers the plane's target direction from the last stored
 * rotation input. LateUpdate positions the icons after that, and OnDestroy unsubscribes the
 * callbacks.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Spaceshooter
{
	[RequireComponent(typeof(SpacePlaneController))]
	[RequireComponent(typeof(ShooterBehaviour))]
	public class SpacePlaneInput : MonoBehaviour
	{
		public float mouseSense = 1f;
		public InputActionAsset inputActions;
		private InputAction thrustAction, rotateAction, shootAction;
		private SpacePlaneController plane;
		private ShooterBehaviour shooter;
		/// <summary>
		/// World position of the cursor icon. SpacePlaneController.SetPosVelRotAng also writes it.
		/// </summary>
		public Vector3 _cursorPos;
		[SerializeField]
		private GameObject cursorIcon; 
		[SerializeField]
		private GameObject velocityIcon;
		[SerializeField]
		private GameObject aimIcon;
		[SerializeField]
		private GameObject forwardIcon;
		public float HudDistance = 150; 
		[SerializeField]
		private float HudScale = 1;
		public float cameraSpeed = 10f;
		/// <summary>
		/// When false, the handlers zero thrust, rotation input and shooting instead of reading the
		/// actions.
		/// </summary>
		[HideInInspector]
		public bool takingInputs = true;
		/// <summary>
		/// Update applies this value every frame in TurnTowards until the next rotation callback
		/// replaces it.
		/// </summary>
		private Vector3 _lastRotationInput = default;

		private void Awake()
		{
			plane = GetComponent<SpacePlaneController>();
			shooter = GetComponent<ShooterBehaviour>();
			// A saved sensitivity overrides the Inspector value.
			if (PlayerPrefs.HasKey("MouseSensitivity"))
			{
				mouseSense = PlayerPrefs.GetFloat("MouseSensitivity");
			}
			// inputActions must be assigned and must contain Thrust, Rotation and Shoot. If one is
			// missing, FindAction returns null and Enable throws.
			RegisterInputs();
		}
		private void OnDestroy()
		{
			DeregisterInputs();
		}
		private void Update()
		{
			Camera cam = Camera.main;
			switch (plane.ControlMode)
			{
				case ControlModes.Direct:
				case ControlModes.VirtualJoystick:
					
					// The chase camera sits 25 units behind and 5 above the nose. Its Lerp factor
					// of 20·dt reaches 1 at 20 fps or lower, which snaps the camera into place.
					cam.transform.position = Vector3.Lerp(cam.transform.position, transform.position - (plane.transform.forward * 25) + (plane.transform.up * 5), Time.deltaTime * 20);
					cam.transform.rotation = Quaternion.LookRotation(plane.transform.forward, plane.transform.up);
					if (plane.ControlMode == ControlModes.VirtualJoystick)
					{
						Vector2 mousePos = Mouse.current.position.ReadValue();
						_cursorPos = cam.transform.position + (cam.ScreenPointToRay(mousePos).direction * HudDistance);
					}
					else
					{
						// Moves the cursor 50 units per unit of pitch or yaw away from the point
						// HudDistance ahead of the camera.
						_cursorPos = cam.transform.position + (transform.forward)*HudDistance + (transform.up) * 50 * plane.controlls.pitch + (transform.right) * 50 * plane.controlls.yaw;
					}
					break;
				case ControlModes.TurnTowards:
					Vector3 targetDirection = plane.TurnTowardsTargetDirection;

					// Builds an Euler rotation from the stored input scaled by 50·dt·mouseSense,
					// mixed over the camera's right and up axes. It rotates the current target by
					// that amount, so the target keeps turning while the input stays nonzero.
					targetDirection = Quaternion.Euler((cam.transform.right * _lastRotationInput.y * Time.deltaTime * 50 * mouseSense) + (cam.transform.up * _lastRotationInput.x * Time.deltaTime * 50 * mouseSense)) * targetDirection;
					targetDirection.Normalize();
					plane.TurnTowardsTargetDirection = targetDirection;
					Vector3 cameraDirection = targetDirection;
					cameraDirection.Normalize();
					// This camera trails along the target direction, not the nose, and follows at
					// twice cameraSpeed.
					cam.transform.position = Vector3.Lerp(cam.transform.position, transform.position - (cameraDirection * 25) + (plane.transform.up * 5), Time.deltaTime * cameraSpeed * 2);
					Vector3 cameraUpDirection = Vector3.up;
					cameraUpDirection.Normalize();

					// LookRotation without an up vector uses world up.
					Quaternion rot = Quaternion.LookRotation(cameraDirection);
					cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, rot, Time.deltaTime * cameraSpeed);
					// In this mode the cursor is measured from the plane, not from the camera.
					_cursorPos = transform.position + (targetDirection) * HudDistance;
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Runs after Update, so the icons use this frame's camera pose.
		/// </summary>
		private void LateUpdate()
		{
				SetIconPositions();
		}

		private void SetIconPositions()
		{
			var cam = Camera.main.transform;
			Vector3 camPos = cam.position;
			Vector3 camNorm = cam.up;
			Vector3 upNorm = transform.up;
			cursorIcon.transform.position = _cursorPos;
			Vector3 velNormal = plane._rigidbody.velocity;
			// Below 0.1 speed the velocity icon falls back to the nose, which avoids normalizing a
			// near-zero vector.
			if (velNormal.magnitude < 0.1f)
			{
				velNormal = transform.forward;
			}
			Vector3 velNormalPos = transform.position + (velNormal.normalized) * HudDistance;
			// Vector3.Lerp clamps 75·dt to 1, so the icon snaps into place at 75 fps or lower and
			// is smoothed only at higher frame rates.
			velocityIcon.transform.position = Vector3.Lerp(velocityIcon.transform.position, velNormalPos, Time.deltaTime * 75);
			Vector3 forwardNormalPos = transform.position + (transform.forward) * HudDistance;
			forwardIcon.transform.position = Vector3.Lerp(forwardIcon.transform.position, forwardNormalPos, Time.deltaTime * 75);
			aimIcon.transform.position = forwardIcon.transform.position;
			//Scale
			cursorIcon.transform.localScale = Vector3.one * HudScale;
			velocityIcon.transform.localScale = Vector3.one * HudScale;
			forwardIcon.transform.localScale = Vector3.one * HudScale;
			aimIcon.transform.localScale = Vector3.one * HudScale;

			// Each icon faces the camera but uses a different up reference: default, plane up,
			// world up or camera up.
			cursorIcon.transform.LookAt(camPos);
			velocityIcon.transform.LookAt(camPos, upNorm);
			forwardIcon.transform.LookAt(camPos, Vector3.up);
			aimIcon.transform.LookAt(camPos, camNorm);
		}
		/// <summary>
		/// Both performed and canceled events arrive here, so releasing the action overwrites the
		/// thrust.
		/// </summary>
		private void HandleTrustInput(InputAction.CallbackContext context)
		{
			if (!gameObject.activeInHierarchy || !takingInputs)
			{
				plane.controlls.thrust = Vector2.zero;
				return;
			}
			plane.controlls.thrust = context.ReadValue<Vector2>();
		}
		private void HandleRotationInput(InputAction.CallbackContext context)
		{
			var rotInput = context.ReadValue<Vector2>();
			Camera cam = Camera.main;
			// Blocked input still goes through the switch with zero, so Direct mode writes zeroed
			// controls.
			if (!gameObject.activeInHierarchy || !takingInputs)
			{
				rotInput = Vector3.zero;
			}
			switch (plane.ControlMode)
			{
				case ControlModes.Direct:
					plane.controlls.pitch = rotInput.y * mouseSense;
					plane.controlls.roll = -rotInput.x * mouseSense;
					plane.controlls.yaw = rotInput.x * mouseSense;
					// A canceled event clears all three axes whatever value was read.
					if (context.canceled)
					{
						plane.controlls.pitch = 0;
						plane.controlls.yaw = 0;
						plane.controlls.roll = 0;
					}

					_cursorPos = cam.transform.position + (transform.forward)*HudDistance + (transform.up) * 50 * -rotInput.y + (transform.right) * 50 * rotInput.x;
					break;
				case ControlModes.TurnTowards:
					// The input is only stored below, for Update to turn into steering.
					break;
				case ControlModes.VirtualJoystick:
					var mousePos = Mouse.current.position.ReadValue();
					Vector2 viewPortPos = cam.ScreenToViewportPoint(mousePos);
					viewPortPos *= 2; 
					// Maps the viewport to [-1,1]. The screen centre gives (0,0); the right edge
					// gives yaw 1 and roll −1.
					viewPortPos -= Vector2.one;
					plane.controlls.pitch = -viewPortPos.y; 
					plane.controlls.roll = -viewPortPos.x; 
					plane.controlls.yaw = viewPortPos.x;
					_cursorPos = cam.transform.position + (cam.ScreenPointToRay(mousePos).direction * HudDistance);
					break;
				default:
					break;
			}
			_lastRotationInput = rotInput;
		}
		private void HandleShootInput(InputAction.CallbackContext context)
		{
			if (!gameObject.activeInHierarchy || !takingInputs)
			{
				shooter.TryingToShoot = false;
				return;
			}
			// Treats an analog press as shooting above 0.25.
			bool wantsShoot = context.ReadValue<float>() > 0.25f;
			shooter.TryingToShoot = wantsShoot;
		}

		private void RegisterInputs()
		{
			thrustAction = inputActions.FindAction("Thrust"); thrustAction.Enable();
			rotateAction = inputActions.FindAction("Rotation"); rotateAction.Enable();
			shootAction = inputActions.FindAction("Shoot"); shootAction.Enable();

			thrustAction.performed += HandleTrustInput;
			thrustAction.canceled += HandleTrustInput;

			rotateAction.performed += HandleRotationInput;
			rotateAction.canceled += HandleRotationInput;

			shootAction.performed += HandleShootInput;
			shootAction.canceled += HandleShootInput;
		}
		private void DeregisterInputs()
		{
			// Mirrors RegisterInputs, so a destroyed component leaves no handlers on the shared
			// actions.
			thrustAction.performed -= HandleTrustInput;
			thrustAction.canceled -= HandleTrustInput;

			rotateAction.performed -= HandleRotationInput;
			rotateAction.canceled -= HandleRotationInput;

			shootAction.performed -= HandleShootInput;
			shootAction.canceled -= HandleShootInput;
		}
		private void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(_cursorPos, 1);

			// plane is set in Awake, so before that only the cursor sphere is drawn.
			if (plane == null)
			{
				return;
			}
			Gizmos.color = Color.blue;
			Gizmos.DrawSphere(plane.transform.position + plane.transform.forward * HudDistance, 1);

			Gizmos.color = Color.green;
			Vector3 velocity = plane.GetComponent<Rigidbody>().velocity.normalized;
			// Normalizing a zero velocity gives zero, so the nose stands in for it.
			if (velocity.sqrMagnitude == 0)
			{
				velocity = plane.transform.forward;
			}
			Gizmos.DrawSphere(plane.transform.position + velocity * HudDistance, 1);
		}
	}
}
