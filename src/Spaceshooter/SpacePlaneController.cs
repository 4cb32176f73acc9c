/*
 * Flies a Rigidbody in FixedUpdate using the control values held in `controlls`, which another
 * component writes. Each physics step pushes thrust along the nose plus a scaled sideways share
 * along the main camera's right axis. It then adds a helper force that bends the velocity toward
 * the nose, and applies angular acceleration toward a spin rate chosen by ControlMode, clamped to
 * MaxTorque. The applied force and torque are exposed as fractions for other readers.
 * SetPosVelRotAng teleports the body and, when a SpacePlaneInput is on the same object, re-aims
 * its target direction, its cursor and the main camera.
 */
using UnityEngine;

namespace Spaceshooter
{
	[RequireComponent(typeof(Rigidbody))]
	public class SpacePlaneController : MonoBehaviour
	{
		[HideInInspector]
		public Rigidbody _rigidbody;
		[Header("Input")]
		public float MaxThrust = 250;
		public float MaxTorque = 250;

		public float TurnSpeeed = 2.5f;
		public float SideWardsThrustFactor = 0.25f;
		[HideInInspector]
		public float EngineStrength;
		[HideInInspector]
		public Vector3 ThrustStrength;
		[HideInInspector]
		public Vector3 RotStrength;
		public ControlModes ControlMode = ControlModes.TurnTowards;
		public PitchYawPlaneControlls controlls = PitchYawPlaneControlls.Zero();
		[HideInInspector]
		public Vector3 TurnTowardsTargetDirection = Vector3.forward;
		[Header("Assists")]
		[Space(15)]
		public float VelocityTurning = 1.5f;
		public float MaxHelperThrust = 250;

		private void Awake()
		{
			_rigidbody = GetComponent<Rigidbody>();
			// Starting at one unit per second along the nose gives the heading assist a nonzero
			// speed from the first step.
			_rigidbody.velocity = transform.forward;
		}

		private void FixedUpdate()
		{
			ApplyThrusterForces();
		}
		private void ApplyThrusterForces()
		{
			//turning and translating
			Camera cam = Camera.main;
			// thrust.y pushes along the nose and thrust.x pushes sideways at SideWardsThrustFactor
			// strength. With the defaults, thrust (1,1) gives 250 forward and 62.5 sideways.
			// Camera.main must exist.
			Vector3 thrustForce = ((controlls.thrust.y * transform.forward) + (controlls.thrust.x * cam.transform.right * SideWardsThrustFactor)) * MaxThrust;
			_rigidbody.AddForce(thrustForce, ForceMode.Acceleration);
			// Idle reads 0.1, and the value reaches 1 at 90% of MaxThrust. Full forward thrust
			// gives 1 + 0.1, which is clamped to 1.
			EngineStrength = Mathf.Clamp01((thrustForce.magnitude / MaxThrust) + 0.1f);

			Vector3 velocity = _rigidbody.velocity;
			Vector3 alignedVelocity = Vector3.Project(velocity, transform.forward);
			// The target velocity keeps the current speed but points along the nose-aligned
			// velocity plus thrust; the force is the difference from the actual velocity. At zero
			// speed the target is zero, so there is no assist. If the velocity is perpendicular to
			// the nose, the projection normalizes to zero and the target follows thrust alone.
			Vector3 headingForce = ((((alignedVelocity.normalized * velocity.magnitude) + thrustForce).normalized * velocity.magnitude) - velocity) * VelocityTurning;
			headingForce = Vector3.ClampMagnitude(headingForce, MaxHelperThrust);
			_rigidbody.AddForce(headingForce, ForceMode.Acceleration);

			ThrustStrength = headingForce / MaxHelperThrust;

			//Rotation
			Vector3 angularVelocity = _rigidbody.angularVelocity;
			Vector3 wantedRotVel = Vector3.zero;

			switch (ControlMode)
			{
				case ControlModes.Direct:
				case ControlModes.VirtualJoystick:
					// Angular velocity is in radians per second, so with TurnSpeeed 2.5 a full
					// pitch input asks for 2.5 rad/s about the local right axis.
					wantedRotVel = (transform.right * controlls.pitch) + (transform.forward * controlls.roll) + (transform.up * controlls.yaw);
					wantedRotVel *= TurnSpeeed;
					break;
				case ControlModes.TurnTowards:
					// With a zero target, wantedRotVel stays zero and the torque below only brakes
					// the existing spin.
					if (TurnTowardsTargetDirection.magnitude != 0)
					{
						//standard angles between target and transform directions on each axis
						Vector3 turnTowardsAngles = new Vector3(
							Vector3.SignedAngle(transform.forward, TurnTowardsTargetDirection, Vector3.right),
							Vector3.SignedAngle(transform.forward, TurnTowardsTargetDirection, Vector3.up),
							Vector3.SignedAngle(transform.forward, TurnTowardsTargetDirection, Vector3.forward));

						// transform.right.y is zero with the wings level, so this roll correction
						// grows up to 90 about the nose as the wings tilt.
						Vector3 idealRollRotation = (-transform.forward * transform.right.y * 90f);

						Vector3 targetyawRotation = -Vector3.Project(turnTowardsAngles, transform.up);
						// Signed length of the angle vector along the plane's up axis; this value
						// also sets the blend weight below.
						float pitchAmount = targetyawRotation.magnitude * Vector3.Dot(targetyawRotation.normalized, transform.up);
						Vector3 counterPitchRoll = pitchAmount * 2f * transform.forward;

						// Vector3.Lerp clamps t, so an amount of 0.5 mixes the level roll and the
						// counter roll equally, and 1 or more uses the counter roll alone.
						turnTowardsAngles += Vector3.Lerp(idealRollRotation, counterPitchRoll, Mathf.Abs(pitchAmount));

						// Converts to radians to match Rigidbody.angularVelocity.
						turnTowardsAngles *= Mathf.Deg2Rad;

						wantedRotVel += turnTowardsAngles * TurnSpeeed;
					}
					break;
			}

			// This is the acceleration that would reach the wanted spin in one step.
			// Time.deltaTime returns the fixed step inside FixedUpdate. For example, a 1 rad/s gap
			// at 0.02 s needs 50, which is under the default 250 cap.
			Vector3 neededAccel = (wantedRotVel - angularVelocity) / Time.deltaTime;

			neededAccel = Vector3.ClampMagnitude(neededAccel, MaxTorque);

			_rigidbody.AddTorque(neededAccel, ForceMode.Acceleration);
			RotStrength = neededAccel / MaxTorque;
		}

		/// <summary>
		/// The transform is set before the camera placement, which reads transform.position and
		/// transform.up.
		/// </summary>
		public void SetPosVelRotAng(Vector3 pos, Vector3 vel, Quaternion rot, Vector3 angularV)
		{
			transform.position = pos;
			transform.rotation = rot;

			SpacePlaneInput spaceInput = GetComponent<SpacePlaneInput>();

			if (spaceInput != null)
			{
				TurnTowardsTargetDirection = rot * Vector3.forward;

				spaceInput._cursorPos = transform.position + TurnTowardsTargetDirection;

				// Uses the same 25-back, 5-up offset as the chase camera in SpacePlaneInput, so
				// the camera starts in place instead of lerping there.
				Camera.main.transform.position = transform.position - (rot * Vector3.forward * 25) + (transform.up * 5);
				Camera.main.transform.rotation = Quaternion.LookRotation(TurnTowardsTargetDirection);
			}
			// _rigidbody is assigned in Awake, so a call made before Awake moves only the
			// transform.
			if (_rigidbody != null)
			{
				_rigidbody.velocity = vel;
				_rigidbody.angularVelocity = angularV;
			}
		}
	}

	/// <summary>
	/// Holds the control state for one plane. thrust.x is sideways and thrust.y is forward; pitch,
	/// yaw and roll are multiplied by TurnSpeeed in the Direct and VirtualJoystick modes.
	/// </summary>
	public struct PitchYawPlaneControlls
	{
		public Vector2 thrust;
		public float pitch;
		public float yaw;
		public float roll;

		public static PitchYawPlaneControlls Zero()
		{
			return new PitchYawPlaneControlls
			{
				thrust = Vector2.zero,
				pitch = 0,
				yaw = 0,
				roll = 0,
			};
		}
	}
}
