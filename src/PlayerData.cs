/*
 * Holds one character's per-round state: ID, level, score values, rank, stage flag, HUD name,
 * model and AI state. PlayerController resets it through Reset each round. GetScore turns kills
 * and finishing order into points.
 */
using UnityEngine;

[System.Serializable]
public class PlayerData
{
    public enum ModelID
    {
        JIKI = 0,
        WANI = 1,
        OTAMA = 2,
        NIWA = 3,

        MAX
    }

    /// <summary>
    /// Orders for GetScore; EXP reads as "use ResultOrder".
    /// </summary>
    public enum ScoreID
    {
        EXP = 0
    }

	[SerializeField]
	public int ID;

	[SerializeField]
	public int Level;

	[SerializeField]
	public int Score;

	[SerializeField]
	public int KillCounter;

	[SerializeField]
	public int Rank;

	[SerializeField]
	public int ResultOrder;

	[SerializeField]
	public bool OnStage;

    [SerializeField]
    public string HudName;

	[SerializeField]
	public ModelID BodyID = ModelID.JIKI;

	private int maxLevel = 10;

	public int GetModelID()
	{
		return (int)BodyID;
	}

	public void SetModelID(int target)
	{
		BodyID = (ModelID)target;
	}

	private int[] ScoreTable = 
	{
		10,	150, 70, 50, 40, 30, 20, 15, 10
	};
	
	/// <summary>
	/// An order of 0 falls back to ResultOrder, and the result is clamped to the table. For
	/// example, 2 kills with ResultOrder 1 give 2 × 10 + 150 = 170.
	/// </summary>
	public int GetScore(int order = 0)
	{
		if (order == 0)
		{
			order = ResultOrder;
		}

		order = Mathf.Clamp (order, 0, ScoreTable.Length-1);
		return KillCounter * ScoreTable [0] + ScoreTable [order];
	}

	public void Reset(int targetID = 0)
	{
		ID = targetID;
		Level = 1;
		Score = 0;
		Rank = 0;
		ResultOrder = 0;
		KillCounter = 0;

		// The upper bound MAX is excluded, so the random model is one of the four named ones.
		BodyID = (ModelID)Random.Range (0, (int)ModelID.MAX);

		OnStage = true;

        State = ActionBehaviors.None;

		// Needs GameManager.Instance and its PlayerManager to exist; AddLevel caps the level at
		// this value.
		maxLevel = GameManager.Instance.pm.Config.MaxLevel;
	}

    public void SetupHudName(string name, int rankInx)
    {
        // The name is prefixed with a sprite tag indexed by rank, so rank 3 and "CPU" give
        // "<sprite=3>CPU".
        HudName = string.Format("<sprite={0}>{1}", rankInx, name);
    }

	public enum ActionBehaviors
	{
		None = 0,
		ItemFirst = 1,
		AttackFirst = 2
	}

	[SerializeField]
	public ActionBehaviors State = ActionBehaviors.None;

	public void OutStage()
	{
		OnStage = false;
	}

	/// <summary>
	/// Level never goes past the cap read in Reset.
	/// </summary>
	public void AddLevel()
	{
		Level++;
		if (Level > maxLevel)
		{
			Level = maxLevel;
		}
	}
}
