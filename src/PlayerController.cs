/*
 * Drives one character, either the human player or a CPU. A NavMeshAgent steers CPUs, a Rigidbody
 * takes knockback, and a TailHandler owns the tail model and its collider. Initialize resets a
 * character for a round, and the owner then calls OnUpdate every frame. Collision and trigger
 * callbacks only record intent: the doApplyForce/recordForce, bombForce and doAttack flags and
 * values are consumed on the next OnUpdate. The isAttackOn window, opened by AnimEventAttack and
 * closed by AnimEventIdle, decides whether trigger contacts push others and whether items can be
 * picked up. Dropping below the stage height takes the character out, credits the knocker and
 * checks for game over or stage clear.
 */
using System;
using AIBehavior;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent (typeof(NavMeshAgent))]
public class PlayerController : MonoBehaviour
{
	protected NavMeshAgent agent = null;
	protected GameManager gm = null;
	protected Rigidbody rigid = null;
	protected PlayerConfig config = null;
	protected TailHandler tail = null;

	[Header ("Config")]
	[SerializeField]
	private Animator anim = null;

	[SerializeField]
	private bool isPlayer = false;
	public bool IsPlayer { get { return isPlayer; } }
	public bool IsCPU { get { return !isPlayer; } }

	private bool isAgentOn = false;
	/// <summary>
	/// The stored flag and the agent's real state can differ. The human player's agent stays
	/// disabled whatever value is set, while CheckAgentSwitch still reads the flag.
	/// </summary>
	public bool AgentSwitch
	{
		get { return isAgentOn; }
		set 
		{ 
			isAgentOn = value;
			agent.enabled = IsPlayer ? false : value;
		}
	}

	/// <summary>
	/// Together with ForceFromID this tracks who last knocked this character, with -1 meaning
	/// nobody. Both are cleared on landing and on bomb or explosion hits, so a fall credits only a
	/// knock that happened since the last ground contact.
	/// </summary>
	public bool IsFromPlayer { get; set; }
	public int ForceFromID { get; set; }

	public bool IsStage { get { return playData.OnStage; } }

	/// <summary>
	/// A position at or below this y counts as fallen off the stage.
	/// </summary>
	private const float outStageHeight = -5.0f;

	public bool OutStage()
	{
		return (transform.position.y <= outStageHeight);
	}

	private const string AnimNameHitted = "HITTED";
	private const string AnimNameAttack = "HIT";
	private const string AnimNameAttackL = "HIT_L";
	private const string AnimNameIdle = "IDLE";

	private const string TagPlayer = "Player";
	private const string TagTail = "Tail";
	private const string TagItem = "Item";
	private const string TagBomb = "Bomb";
	private const string TagGround = "Ground";

	[Header ("Data")]
	[SerializeField]
	private PlayerData playData = null;
	public PlayerData Data { get { return playData; } }

	public int Level { get { return playData.Level; } }

	private AIBehaviors behaviors = null;

	[Header ("Effect")]
	[SerializeField]
	private ParticleSystem effectHit = null;

	[SerializeField]
	private ParticleSystem effectItem = null;

	[SerializeField]
	private ParticleSystem effectSmoke = null;
	private ParticleSystem.EmissionModule effectSmokeEmiss;

	[SerializeField]
	private TrailRenderer effectTrail = null;

	[SerializeField]
	private PlayerData.ActionBehaviors State = PlayerData.ActionBehaviors.None;

	[SerializeField]
	private GameObject objDest = null;

	[SerializeField]
	protected bool OnGround = false;

	[Header ("Debug")]
	[SerializeField]
	private Vector3 velocity = Vector3.zero;

	[SerializeField]
	private float AttackRadius = 1.0f;

	[SerializeField]
	private Vector3 force = Vector3.zero;

	private Vector3 originWorldPos = Vector3.zero;

	private Vector3 trailCenter = Vector3.zero;
	private Vector3 trailSize = Vector3.zero;

	private Vector3 recordForce = Vector3.zero;

	private Vector3 bombForce = Vector3.zero;
	/// <summary>
	/// Bombs are pushed with a fifth of the attacker's level force.
	/// </summary>
	private const float factorBombAndTail = 0.2f;

	/// <summary>
	/// After Initialize or SetupCharacter, OnUpdate spends this many seconds doing nothing but
	/// counting down. CPU AI behaviors are switched on when the countdown ends.
	/// </summary>
	private const float delayTime = 0.5f;
	private float delay = 0.0f;

	private bool doApplyForce = false;
	private bool doApplyBombForce = false;

	private Rigidbody rigidBomb = null;

	private bool doAttack = false;

	/// <summary>
	/// The float Range is inclusive, so each CPU attacks at a random interval of 1 to 6 seconds
	/// measured from the last attack.
	/// </summary>
	private void RefreshAttackTime()
	{
		attackTimer = 0.0f;
		attackTime = UnityEngine.Random.Range(1.0f, 6.0f);
	}

	private float attackTime = 0.0f;
	private float attackTimer = 0.0f;

	public bool IsAttack
	{
		get
		{
			return isAttackOn;
		}
	}

	private bool isAttackOn = false;

	/// <summary>
	/// Opens the attack window. While it is open, OnTriggerEnter pushes others and OnCollisionEnter
	/// ignores items.
	/// </summary>
	public void AnimEventAttack()
	{
		isAttackOn = true;
	}

	/// <summary>
	/// Closes the window and asks a CPU's AI to go back to state 0. ChangeState ignores this for
	/// the player and during the start delay.
	/// </summary>
	public void AnimEventIdle()
	{
		isAttackOn = false;
		
		ChangeState(0);
	}

	protected virtual void Awake()
	{
		if (anim == null)
		{
			Debug.LogErrorFormat ("anim is null.");
		}

		agent = GetComponent<NavMeshAgent> ();
		rigid = GetComponent<Rigidbody> ();
		tail = GetComponent<TailHandler> ();
		behaviors = GetComponent<AIBehaviors> ();
		// The emission module is cached once here, and every smoke toggle in the code goes through
		// it.
		effectSmokeEmiss = effectSmoke.emission;
	}

	/// <summary>
	/// Order matters: Data.Reset randomizes the model, the player's saved model is applied
	/// afterwards, and only then is the model ID read for the tail. gm must be set before
	/// ApplyConfig, which returns early without it.
	/// </summary>
	public virtual void Initialize(Color targetColor, bool show = true)
	{
		gm = GameManager.Instance;

        ForceFromID = -1;

        if (IsCPU && behaviors != null)
        {
            behaviors.SetActive(false);
        }

        // The spawn position is captured on the first call only, so later rounds return to the
        // same place. PlayerManager's SetupCpu moves CPUs there before this runs.
        if (originWorldPos == Vector3.zero)
        {
        	originWorldPos = transform.position;
        }

		AgentSwitch = !IsPlayer;

		RefreshAttackTime ();

		rigid.useGravity = true;
		rigid.isKinematic = false;
		rigid.velocity = Vector3.zero;
		rigid.angularVelocity = Vector3.zero;
		transform.position = originWorldPos;
		transform.rotation = Quaternion.identity;

		// The player gets ID 0 and a CPU gets its sibling index + 1. For example, a CPU at sibling
		// index 2 gets ID 3, which AddKillCounterFromID maps back to cpuArray[2].
		int id = IsCPU ? (transform.GetSiblingIndex () + 1) : 0;
		Data.Reset (id);

		if (IsPlayer)
		{
			// On the title screen the player's random model is saved to user data; during play the
			// saved model replaces it.
			if (gm.IsTitle)
			{
				gm.UserData.SetCharacterID (Data.GetModelID ());
			}
			else
			{
				Data.SetModelID (gm.UserData.GetCharacterID ());
			}
		}

		string name = IsCPU ? transform.name : gm.UserData.GetName ();

		if (show && IsCPU)
		{
			// id - 1 is a CPU's zero-based slot in the shuffled name order.
			name = gm.pm.GetRandomName (id - 1);
		}

		// The integer Range excludes its upper bound, so CPU ranks fall in 0..15.
		Data.Rank = IsCPU ? UnityEngine.Random.Range (0, 16) : gm.UserData.GetRank ();
		Data.SetupHudName (name, Data.Rank);

        isAttackOn = false;
        OnGround = false;

        doApplyForce = false;
        recordForce = Vector3.zero;

        doApplyBombForce = false;
        bombForce = Vector3.zero;

        doAttack = false;

		effectSmoke.Clear ();
		effectHit.Clear ();
		effectItem.Clear ();
		effectTrail.Clear ();

		effectSmokeEmiss.enabled = false;

		effectHit.gameObject.SetActive (false);
		effectItem.gameObject.SetActive (false);

		int model = Data.GetModelID ();
		tail.Initialize (model);
		tail.SetColor (targetColor);
		SetTail ();

        tail.UpdateTail(Level);
        
		Idle ();

		delay = delayTime;

		ApplyConfig ();

		objDest = null;

		force = Vector3.zero;
        
		gameObject.SetActive (show);
		// Warp moves the agent itself after the transform has been reset, keeping the two in step.
		agent.Warp (originWorldPos);
	}

	/// <summary>
	/// Sets up only the tail look, level and idle pose. Data, physics and position are left
	/// untouched.
	/// </summary>
	public void SetupCharacter(Color targetColor, int bodyID, int level)
	{
		tail.Initialize (bodyID);
		tail.SetColor (targetColor);
		tail.UpdateTail (level);

		Idle ();

		delay = delayTime;
	}

	public virtual void OnUpdate()
	{
    	// An off-stage character stops updating entirely, so CheckOutStage does its work only once
    	// per fall.
    	if (!IsStage)
    	{
    		return;
    	}
	
		if (gm.IsReadyGo)
		{
			return;
		}
	
		State = Data.State;
		velocity = rigid.velocity;
		
		tail.OnUpdate ();

		CheckOutStage ();

		// Returning here holds back queued forces, attacks and air drift until the delay runs out.
		if (delay > 0.0f)
		{
			delay -= Time.deltaTime;

			if (IsCPU && behaviors != null)
			{
				if (delay <= 0.0f)
				{
					behaviors.SetActive (true);
					behaviors.ChangeActiveState (behaviors.initialState);
				}
			}
			return;
		}

		if (IsCPU)
		{
			attackTimer += Time.deltaTime;

			if (attackTimer >= attackTime)
			{
				Attack ();

				RefreshAttackTime ();
			}
		}

		// Applies the largest impulse recorded since the last update as one impulse, then clears
		// it so the next hits start from zero.
		if (doApplyForce)
		{
            if (IsFromPlayer)
            {
                gm.gameUI.side.AddComboName(Data.HudName);
            }

			doApplyForce = false;
			rigid.AddForce (recordForce, ForceMode.Impulse);
			recordForce = Vector3.zero;

			anim.Play (AnimNameHitted);

			if (IsPlayer)
			{
				gm.HapticOnHit ();
			}

			if (IsPlayer)
			{
				gm.Record.Hits++;
			}
		}

		if (doApplyBombForce)
		{
			doApplyBombForce = false;

			if (rigidBomb != null)
			{
				rigidBomb.AddForce (bombForce, ForceMode.Impulse);
			}

			bombForce = Vector3.zero;
		}

		if (doAttack)
		{
			// While the tail is locked, doAttack stays set and the attack is retried on each
			// update.
			if (!tail.IsLock)
			{
				doAttack = false;

				if (IsCPU)
				{
					bool normalAttack = (UnityEngine.Random.Range (0, 100) < 50);
					anim.Play(normalAttack ? AnimNameAttack : AnimNameAttackL);
				}
				else
				{
					anim.Play(AnimNameAttack);
				}

				anim.speed = gm.pm.Config.GetAttackSpeed (Level);
			}
		}

		// While airborne and not rising, the character drifts forward at agent speed × AirFactor.
		// The defaults give 5 × 1 = 5 units per second.
		if ((!OnGround) && (velocity.y <= 0.0f))
		{
			transform.position += transform.forward * agent.speed * gm.pm.Config.AirFactor * Time.deltaTime;
		}
	}

	/// <summary>
	/// The index selects an AI behavior state. It does nothing for the player, or for a CPU still
	/// in its start delay.
	/// </summary>
	public void ChangeState(int index)
	{
		if (IsCPU && (behaviors != null) && (delay <= 0.0f))
		{
			behaviors.SetActive (true);
			behaviors.ChangeActiveStateByIndex (index);
		}
	}

	/// <summary>
	/// ApplyForce turns the agent off; landing turns it back on for CPUs and points them at the
	/// nearest item.
	/// </summary>
	private void CheckAgentSwitch()
	{
		if (!AgentSwitch && (!IsPlayer))
		{
			AgentSwitch = true;

			ActionItemFirst (false);
		}
	}

	private void CheckOutStage()
	{
		if (OutStage ())
		{
			// Making the body kinematic without gravity freezes it below the stage.
			playData.OnStage = false;

			rigid.useGravity = false;
			rigid.isKinematic = true;

			effectSmokeEmiss.enabled = false;
			
			gm.effects.EffectDrop (transform.position, true);

			tail.ShowModel (false);

            if (IsCPU)
            {
    			if (IsFromPlayer)
    			{
    				gm.Record.Kills++;

                    gm.gameUI.side.AddKillName(Data.HudName);
    				gm.gameUI.RefreshKills ();
    			}
            }

            // The knocker recorded by the last hit before this fall gets the kill.
            if (ForceFromID != -1)
            {
                gm.pm.AddKillCounterFromID(ForceFromID);
            }

			// Every character that drops out is reported to ResultRank.
			gm.result.ResultRank (gameObject.GetComponent<PlayerController> ());

			// The player falling checks for game over. A CPU falling checks for stage clear, which
			// holds only once every CPU is off stage.
			if (IsPlayer)
			{
				gm.CheckGameOver ();
			}
			else
			if (gm.pm.CheckStageClear ())
			{
				gm.CheckStageClear ();
			}
		}
	}

	public void OnAttack(AttackData attackData)
	{
	}

	/// <summary>
	/// Maps AI behavior animation states onto this controller: HIT queues an attack and IDLE plays
	/// idle.
	/// </summary>
	public void OnAnimationState(AIAnimationState animState)
	{
		if (animState != null)
		{
			var state = animState.name;

			if (string.Compare (state, AnimNameAttack) == 0)
			{
				Attack ();
			}
			else
			if (string.Compare (state, AnimNameIdle) == 0)
			{
				Idle ();
			}
		}
	}

	/// <summary>
	/// Only leaving a Ground-tagged collider counts. Smoke is emitted while airborne and the trail
	/// while grounded.
	/// </summary>
	private void OnCollisionExit(Collision other) 
	{
		if (OnGround)
		{
	        if (other.gameObject.CompareTag(TagGround))
	        {
	        	OnGround = false;

				effectSmokeEmiss.enabled = !OnGround;
				effectTrail.emitting = OnGround;
	        }
		}
	}

	private void OnCollisionEnter(Collision other) 
	{
		if (!OnGround) 
		{
	        bool onGround = other.gameObject.CompareTag(TagGround);
	        if (onGround)
	        {
	        	OnGround = true;

				effectSmokeEmiss.enabled = !OnGround;
				effectTrail.emitting = OnGround;

                // Landing ends the knock's attribution and zeroes pitch and roll, keeping only the
                // yaw.
                IsFromPlayer = false;
                ForceFromID = -1;
                
                var angles = transform.localEulerAngles;
                transform.localEulerAngles = new Vector3(0.0f, angles.y, 0.0f);
                
				CheckAgentSwitch ();
	        }
		}

        // An item is eaten only when the first contact's own collider is tagged Player, so
        // contacts through other colliders do not count.
        if (!isAttackOn)
        {
         	bool item = other.gameObject.CompareTag(TagItem);
         	if (item)
         	{
				ContactPoint contact = other.contacts [0];
         		if (contact.thisCollider.gameObject.CompareTag(TagPlayer))
         		{
         			if (IsPlayer)
         			{
						gm.Record.Meats++;
         			}

					gm.items.RecycleItem (other.gameObject);

					AddTail ();

					TriggerEffectItem (contact.point);
				}
			}
        }
	}

	/// <summary>
	/// Only acts while the attack window is open. The character controller is looked up on the hit
	/// collider or any of its parents, so tail colliders resolve to their owner.
	/// </summary>
	protected virtual void OnTriggerEnter(Collider other)
	{
        if (!isAttackOn)
        {
	        return;
        }

		bool tail = other.gameObject.CompareTag (TagTail);
		bool player = other.gameObject.CompareTag (TagPlayer);
		bool bombObj = other.gameObject.CompareTag (TagBomb);

		PlayerController pc = other.GetComponent<PlayerController> ();
		if (pc == null)
		{
			pc = other.GetComponentInParent<PlayerController> ();
		}

		// The point on the other collider's bounds nearest this character serves as both the
		// impact point and the push origin.
		var edge = other.ClosestPointOnBounds (transform.position);
		
		if (bombObj)
		{
			// The bomb is pushed from the impact point toward its center. Only the strongest push
			// in a frame is kept; a weaker one falls through without changing the bomb force or
			// attribution.
			float factor = config.GetForceFactor (Level) * factorBombAndTail;
			var vector = (other.transform.position - edge).normalized * factor;
			TriggerEffectHit (edge);

			if (vector.magnitude > bombForce.magnitude)
			{
				doApplyBombForce = true;
				bombForce = vector;

				rigidBomb = other.GetComponent<Rigidbody>();

                IsFromPlayer = false;
                ForceFromID = -1;

                return;
			}
    	}
    	else
		if (tail || player)
    	{
			if (pc != null)
			{
				int myID = this.gameObject.GetInstanceID ();
				int targetID = pc.gameObject.GetInstanceID ();

				// A character touching its own tail is ignored.
				if (myID == targetID)
				{
					return;
				}

				pc.TriggerEffectHit (edge);

				// If both characters are attacking, each is pushed away from the impact point with
				// the other's level and credited to the other. Otherwise only the target is
				// pushed, away from this character's position.
				if (pc.IsAttack)
				{
					pc.ApplyForce (edge, this.Level);
					pc.IsFromPlayer = IsPlayer;
                    pc.ForceFromID = Data.ID;

					ApplyForce (edge, pc.Level);
					IsFromPlayer = pc.IsPlayer;
                    ForceFromID = pc.Data.ID;
				}
				else
				{
					pc.ApplyForce (transform.position, this.Level);
					pc.IsFromPlayer = IsPlayer;
                    pc.ForceFromID = Data.ID;
				}

	    		if (IsPlayer)
				{
					gm.HapticOnAttack ();
				}
	    	}
	    	else
    		{
    			Debug.LogWarningFormat ("Attack -> no control.");
    		}
		}
	}

	private void TriggerEffectItem(Vector3 worldPos)
	{
		effectItem.Clear ();
		effectItem.transform.position = gm.gameUI.GetEffectPos (worldPos);
		effectItem.gameObject.SetActive (true);
		effectItem.Play ();
	}

	public void TriggerEffectHit(Vector3 worldPos)
	{
    	effectHit.Clear ();
		effectHit.transform.position = gm.gameUI.GetEffectPos (worldPos);
		effectHit.gameObject.SetActive (true);
    	effectHit.Play ();
	}

	/// <summary>
	/// An explosion turns off steering and clears attribution. The tail is cut around the blast,
	/// and the level becomes whatever CutoffTail returns.
	/// </summary>
	public void ExplosiveHandler(Vector3 from, float radius)
	{
		AgentSwitch = false;
        IsFromPlayer = false;
        ForceFromID = -1;
		
		if (IsPlayer)
		{
    		gm.HapticOnHit ();
		}

		if (IsPlayer)
		{
			gm.Record.Explosives++;
		}

		int newlevel = tail.CutoffTail (from, radius);
		if (newlevel != Level)
		{
			playData.Level = newlevel;
			SetTail ();
		}
		
		anim.Play (AnimNameHitted);
	}

	private void AddTail()
	{
		playData.AddLevel ();
		SetTail ();

    	if (IsPlayer)
		{
    		gm.HapticOnItem ();
		}

		if (IsCPU)
		{
			ChangeState (1);
		}
	}

	/// <summary>
	/// Keeps the tail model, AttackRadius and the tail collider in step with the current level.
	/// </summary>
	private void SetTail()
	{
		tail.SetTail (Level);
		AttackRadius = gm.pm.Config.GetTailLength (Level);
		tail.SyncCollider (AttackRadius);
	}

	/// <summary>
	/// Only queues the attack; OnUpdate plays it once the tail is not locked. It is ignored while
	/// inactive, off stage or airborne.
	/// </summary>
	public virtual void Attack()
	{
		if (!gameObject.activeSelf)
		{
			return;
		}

		if (!IsStage)
		{
			return;
		}

		if (OnGround)
		{
			doAttack = true;
		}
	}

	public virtual void Idle()
	{
		if (!gameObject.activeSelf)
		{
			return;
		}

		anim.Play (AnimNameIdle);
	}

	/// <summary>
	/// Returns early while off stage, so an off-stage character keeps its queued force unchanged.
	/// </summary>
	public void ApplyForce(Vector3 from, int level = 1)
	{
		if (!IsStage)
		{
			return;
		}

		var factor = config.GetForceFactor (level);

		var direction = (transform.position - from).normalized;
		var horizontal = new Vector3 (direction.x, 0.0f, direction.z);

		// The vertical part equals the horizontal length, giving a 45° launch. For example, a hit
		// from directly west with factor 50 gives (50, 50, 0). A hit from directly above gives
		// zero force but still disables steering.
		force = (horizontal * factor) + (Vector3.up * horizontal.magnitude * factor);

		AgentSwitch = false;
		doApplyForce = true;

		// Among several hits before the next update, only the strongest is kept.
		if (force.magnitude > recordForce.magnitude)
		{
			recordForce = force;
		}
	}

	public void AddVelocity(Vector3 v)
	{
		if (!IsStage)
		{
			return;
		}
		rigid.velocity += v;
	}

	public void ApplyVelocity(Vector3 v)
	{
		if (!IsStage)
		{
			return;
		}
		rigid.velocity = v;
	}

	/// <summary>
	/// Does nothing until Initialize has set gm. After that it copies the shared config into the
	/// agent and body.
	/// </summary>
	public void ApplyConfig()
	{
		if (gm == null)
		{
			return;
		}

		config = gm.pm.Config;

		agent.speed = config.SpeedBase;
		agent.baseOffset = config.BaseOffset;
		agent.acceleration = config.Acceleration;
		if (rigid != null)
		{
			rigid.mass = config.Mass;
			rigid.drag = config.Drag;
			rigid.angularDrag = config.AngularDrag;
		}
	}

	/// <summary>
	/// Works only while on stage, after the start delay, and while the agent switch is on; a null
	/// target is ignored.
	/// </summary>
	public void SetDest(GameObject obj)
	{
		if (!IsStage)
		{
			return;
		}

		if (delay > 0.0f)
		{
			return;
		}

		if (AgentSwitch && (obj != null))
		{
			agent.SetDestination (obj.transform.position);
		}
	}

	/// <summary>
	/// Steers toward the nearest item reported by the item manager.
	/// </summary>
	public void ActionItemFirst(bool force = false)
	{
		SetDest (gm.items.GetNearestItem (transform.position));
	}

    /// <summary>
    /// Inspector edits made during play are pushed into the agent and body right away.
    /// </summary>
    private void OnValidate()
    {
		if (Application.isPlaying)
		{
	    	ApplyConfig ();
		}
    }
}
