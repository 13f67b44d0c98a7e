/*
 * Moves a physics ball from launch to rest. Init caches the Rigidbody and TrackCollisions used by
 * every physics method, so it must run first. Launch adds an impulse. Each FixedUpdate rebuilds
 * the contact flags and brakes the ball, and Update uses those flags to freeze it once it has been
 * still for a second. Ghost-style balls instead remove themselves when slow, stopped, timed out or
 * touching a Multiball collider.
 */
using UnityEngine;
using com.draritec.lib;
using com.draritec.lib.components;

public class BallHandler : MonoBehaviour
{
	public enum Style
	{
		Standard,
		Ghost,
		Multiball
	}

	[System.NonSerialized]
	public bool isOnFloor;

	[System.NonSerialized]
	public Tile.GroundStyle groundStyle;

	[System.NonSerialized]
	public Style style;

	// use for torque calculations when hitting pop-up walls
	[System.NonSerialized]
	public Vector3 prevVelocity;

	// state to restore when game unpauses
	public Vector3 pauseVelocity;
	public Vector3 pauseAngularVelocity;

	public GameObject realBall;
	public GameObject ghostBall;
	public GameObject multiBall;
	public GameObject shadow;

	bool initialised;
	bool destroyed;
	bool paused;
	[System.NonSerialized]
	public bool stopped = true;
	/// <summary>
	/// Seconds of unbroken stillness; reaching 1 freezes the ball.
	/// </summary>
	float stoppedSeconds;
	[System.NonSerialized]
	public bool isOnGround = true;

	Rigidbody body;
	TrackCollisions collisions;
	float ghostDestroyTime;
	bool isOnScreen;
	bool isHidden;

	void Start ()
	{
		/*
		this used to be performed in Start() but raycasts seem to be failing on iPhone 5 of all things
		where your ball is only halfway dropped onto the ground.
		the problem with this sledgehammer approach is that it can cause large visible adjustments to the ball's position
		so a better solution might be to use Awake() or manually call Init() before raycasting - then use the isOnFloor etc. state
		guards are in place to prevent the second call to Init():
		*/
		Init ();
	}

	public void Init ()
	{
		if (initialised) {
			return;
		}
		initialised = true;
		body = GetComponent<Rigidbody> ();
		collisions = GetComponent<TrackCollisions> ();
	}

	public void SetStyle (Style style)
	{
		this.style = style;
		realBall.SetActive (style == Style.Standard);
		ghostBall.SetActive (style == Style.Ghost);
		multiBall.SetActive (style == Style.Multiball);

		if (style == Style.Ghost) {
			return;
		}

		// create a shadow for the regular ball and multiball but not the ghost
		shadow = PrefabPool.Create ("prefabs/BallShadow", Game.inst.level);
		shadow.transform.position = transform.position;
	}

	public void Launch (Vector3 direction, float power)
	{
		stopped = false;
		stoppedSeconds = 0;
		body.isKinematic = false;
		ghostDestroyTime = Time.time + 3;
		// Normalizing means power alone sets the impulse size, whatever the length of direction.
		body.AddForce (direction.normalized * power, ForceMode.Impulse);
	}

	void OnCollisionEnter (Collision collision)
	{
		if (style == Style.Ghost) {
			return;
		}

		// A relative speed of 2 gives volume 0.5, and 4 or more gives 1; a contact with zero
		// relative speed plays nothing.
		float volume = Mathf.Min (1, collision.relativeVelocity.magnitude / 4);
		if (volume <= 0) {
			return;
		}

		// A GroundRef on the hit object wins, then a TileRef on it or a parent; with neither, the
		// style stays Unknown.
		Tile.GroundStyle groundStyle = Tile.GroundStyle.Unknown;
		GroundRef groundRef = collision.gameObject.GetComponent<GroundRef> ();
		if (groundRef != null) {
			groundStyle = groundRef.groundStyle;
		}

		// hit up against a block of grass for example
		else {
			var tileRef = collision.gameObject.GetComponentInParent<TileRef> ();
			if (tileRef != null) {
				groundStyle = tileRef.tile.groundStyle;
			}
		}

		if (groundStyle == Tile.GroundStyle.Unknown) {
			Sounds.Play ("fabricrustle", volume);
		}

		if (groundStyle == Tile.GroundStyle.Grass) {
			Sounds.Play ("ball_land", volume);
		}

		if (groundStyle == Tile.GroundStyle.Mud) {
			var sfxSplat = PrefabPool.Create ("prefabs/MudSplat", Game.inst.level);
			sfxSplat.transform.position = body.transform.position;
			Sounds.Play ("mud", volume);
		}
	}

	void Update ()
	{
		isOnScreen = CameraHandler.inst.IsOnScreen (gameObject);
		bool shadowShouldBeActive = !isHidden && isOnScreen;
		if (shadow != null && shadow.activeSelf != shadowShouldBeActive) {
			shadow.SetActive (shadowShouldBeActive);
		}

		if (paused) {
			return;
		}

		// Each removal path returns at once, so the rest of Update is skipped.
		if (style == Style.Ghost) {
			if (Time.time > ghostDestroyTime) {
				Destroy ();
				return;
			}
			if (body.velocity.magnitude < 0.1f) {
				Destroy ();
				return;
			}
			if (stopped) {
				Destroy ();
				return;
			}
			foreach (Collision collision in collisions.collisions) {
				if (collision.collider == null) {
					continue;
				}
				if (collision.collider.name == "Multiball") {
					Destroy ();
					return;
				}
			}
		} else {
			if (!isOnGround) {
				// The flag keeps the sound from restarting every frame while the ball falls faster
				// than 3.
				if (body.velocity.y < -3 && !fallSoundPlaying) {
					fallSoundPlaying = true;
					Sounds.Play ("ball_fall");
				}
			}

			if (body.velocity.y > -0.1f && fallSoundPlaying) {
				fallSoundPlaying = false;
				Sounds.FadeOut ("ball_fall", 0.2f);
			}
		}

		if (stopped) {
			return;
		}
		// The timer is reset while airborne, or when moving faster than 0.01 on the floor, 0.05 on
		// grass or 0.08 on mud; a ball rolling on grass at 0.03 is stopped after one second.
		stoppedSeconds += Time.deltaTime;
		if (!isOnGround && !isOnFloor) {
			stoppedSeconds = 0;
		}
		if (isOnFloor) {
			if (body.velocity.magnitude > 0.01f) {
				stoppedSeconds = 0;
			}
		}
		if (isOnGround && groundStyle == Tile.GroundStyle.Grass) {
			if (body.velocity.magnitude > 0.05f) {
				stoppedSeconds = 0;
			}
		}
		if (isOnGround && groundStyle == Tile.GroundStyle.Mud) {
			if (body.velocity.magnitude > 0.08f) {
				stoppedSeconds = 0;
			}
		}
		if (stoppedSeconds < 1) {
			return;
		}

		// Making the body kinematic also makes FixedUpdate skip its contact scan and braking.
		stopped = true;
		body.velocity = Vector3.zero;
		body.angularVelocity = Vector3.zero;
		body.isKinematic = true;
	}

	bool fallSoundPlaying = false;

	public void SetPlaying (bool playing)
	{
		body.isKinematic = !playing;
		stopped = !playing;
		stoppedSeconds = 0;
	}

	void LateUpdate ()
	{
		if (shadow != null) {
			shadow.transform.position = transform.position;
		}
		prevVelocity = body.velocity;
	}

	public void Hide ()
	{
		// The shadow is set here because Update stops running once the ball is inactive.
		isHidden = true;
		if (shadow != null) {
			shadow.SetActive (!isHidden && isOnScreen);
		}
		gameObject.SetActive (false);
	}

	public void Show ()
	{
		isHidden = false;
		gameObject.SetActive (true);
		if (shadow != null) {
			shadow.SetActive (!isHidden && isOnScreen);
		}
	}

	void FixedUpdate ()
	{
		// While the body is kinematic the scan is skipped, and the contact flags keep their last
		// values.
		if (body.isKinematic) {
			return;
		}
		isOnGround = false;
		isOnFloor = false;
		groundStyle = Tile.GroundStyle.Unknown;
		// With several ground contacts, the last one that resolves a style sets groundStyle.
		foreach (Collision collision in collisions.collisions) {
			if (collision.gameObject.layer == Layers.groundLayer) {
				isOnGround = true;
				GroundRef groundRef = collision.gameObject.GetComponent<GroundRef> ();
				if (groundRef != null) {
					groundStyle = groundRef.groundStyle;
				} else {
					var tileRef = collision.gameObject.GetComponentInParent<TileRef> ();
					if (tileRef != null) {
						groundStyle = tileRef.tile.groundStyle;
					}
				}
			}
			if (collision.gameObject.layer == Layers.floorLayer) {
				isOnFloor = true;
			}
		}
		// Braking starts as the speed and is capped per surface. On grass or unknown ground the
		// cap falls from 0.015 to 0.005 as speed rises to 1, so speed 0.5 gives 0.01; floor
		// contact caps it at 0.05. The cap never exceeds the speed, so braking can bring the ball
		// to zero but never reverse it.
		float dampenForce = body.velocity.magnitude;
		if (isOnGround) {
			switch (groundStyle) {
			case Tile.GroundStyle.Unknown:
			case Tile.GroundStyle.Grass:
				float max = Mathf.Lerp (0.015f, 0.005f, Mathf.Clamp01 (dampenForce));
				dampenForce = Mathf.Clamp (dampenForce, 0, max);
				break;
			case Tile.GroundStyle.Mud:
				dampenForce = Mathf.Clamp (dampenForce, 0, 0.08f);
				break;
			}
		}
		if (isOnFloor) {
			dampenForce = Mathf.Clamp (dampenForce, 0, 0.05f);
		}
		if (isOnGround || isOnFloor) {
			body.AddForce (-dampenForce * body.velocity.normalized, ForceMode.VelocityChange);
		}
	}

	public void Pause ()
	{
		paused = true;
		// Velocities are saved before the body goes kinematic; Unpause leaves it kinematic only if
		// the ball had stopped.
		pauseVelocity = body.velocity;
		pauseAngularVelocity = body.angularVelocity;
		body.isKinematic = true;
	}

	public void Unpause ()
	{
		paused = false;
		body.isKinematic = stopped;
		body.velocity = pauseVelocity;
		body.angularVelocity = pauseAngularVelocity;
	}

	/// <summary>
	/// The calls that take an argument resolve to Unity's Object.Destroy, not this method; the flag
	/// makes repeat calls return at once.
	/// </summary>
	public void Destroy ()
	{
		if (destroyed) {
			return;
		}
		destroyed = true;
		if (shadow != null) {
			Destroy (shadow);
		}
		shadow = null;
		Destroy (gameObject);
	}
}
