/*
 * Holds the tuning values for characters, set in the inspector and read through getters. It also
 * turns a character level into tail length, attack animation speed and knockback strength.
 * PlayerManager exposes one shared instance as Config, and PlayerController reads it.
 */
using UnityEngine;

[System.Serializable]
public class PlayerConfig
{
	[SerializeField]
	private float speedBase = 5.0f;
	public float SpeedBase { get { return speedBase; } }

	[SerializeField]
	private float acceleration = 1.0f;
	public float Acceleration { get { return acceleration; } }

	[SerializeField]
	private float baseOffset = 0.0f;
	public float BaseOffset { get { return baseOffset; } }

	[SerializeField]
	private float airFactor = 1.0f;
	public float AirFactor { get { return airFactor; } }

	[SerializeField]
	private float forceMax = 50.0f;
	public float ForceMax { get { return forceMax; } }

	[SerializeField]
	private float forceBase = 50.0f;
	public float ForceBase { get { return forceBase; } }

	[SerializeField]
	private float forceStep = 10.0f;
	public float ForceStep { get { return forceStep; } }

	[SerializeField]
	private float rigidMass = 10.0f;
	public float Mass { get { return rigidMass; } }

	[SerializeField]
	private float rigidDrag = 1.0f;
	public float Drag { get { return rigidDrag; } }

	[SerializeField]
	private float rigidAngularDrag = 0.5f;
	public float AngularDrag { get { return rigidAngularDrag; } }

	[SerializeField]
	private float tailBase = 1.0f;

	[SerializeField]
	private float tailStep = 1.0f;

	[SerializeField]
	private AnimationCurve attackSpeed;

	[SerializeField]
	private float tailUnitScale = 0.34f;
	public float TailUnitScale { get { return tailUnitScale; } }

	[SerializeField]
	private int maxLevel = 10;
	public int MaxLevel { get { return maxLevel; } }

	[SerializeField]
	private int maxPlayers = 8;
	public int MaxPlayers { get { return maxPlayers; } }

	/// <summary>
	/// Tail length grows linearly from tailBase. With the defaults, level 1 gives 1 and level 4
	/// gives 1 + 3 * 1 = 4. PlayerController stores the result as its AttackRadius and sizes the
	/// tail collider with it.
	/// </summary>
	public float GetTailLength(int level)
	{
		return tailBase + (level-1) * tailStep;
	}

	/// <summary>
	/// Returns the curve's value, which PlayerController assigns to the animator speed when an
	/// attack starts.
	/// </summary>
	public float GetAttackSpeed(int level)
	{
		// Level maps to 0..1 on the curve, e.g. level 4 of 10 gives 0.33 and the top level 1.
		float sec = Mathf.Clamp ((level-1) * 1.0f / (maxLevel-1), 0.0f, 1.0f);

		return attackSpeed.Evaluate (sec);
	}

	/// <summary>
	/// Grows linearly with level, then is clamped to 0..forceMax. With the defaults, base and cap
	/// are both 50, so level 3 computes 50 + 2 * 10 = 70 and returns 50.
	/// </summary>
	public float GetForceFactor(int level)
	{
		float force = forceBase + (level-1) * forceStep;

		return Mathf.Clamp (force, 0.0f, forceMax);
	}
}
