/*
 * Owns the human player and a fixed array of CPU controllers and fans work out to them. Awake
 * builds a shuffled name order and moves CPUs onto spawn points. Initialize resets every
 * character. OnUpdate and OnLateUpdate are called from outside each frame; the late pass
 * re-targets CPUs at the nearest item. It also maps character IDs back to controllers for kill
 * counting and checks whether all CPUs have fallen.
 */
using System.Linq;
using UnityEngine;

public class PlayerManager : MonoBehaviour 
{
	[SerializeField]
	private IOGameController player = null;

	public GameObject Player { get { return player.gameObject; } }
	public PlayerController PlayerCtrl { get { return player; } }

	[SerializeField]
	private PlayerController prefabCPU = null;

	[SerializeField]
	private GameObject spwarnPoints = null;

	[Header ("COLOR")]
	[SerializeField]
	private Color playerColor = Color.green;

	[Header ("Config")]
	[SerializeField]
	public RandomNamesData UsedNamesData;

	[SerializeField]
	private int[] namesInx;

	[SerializeField]
	private PlayerConfig config = null;
	public PlayerConfig Config { get { return config; } }

	[Header ("CPU")]
	[SerializeField]
	private PlayerController[] cpuArray = null;

	[SerializeField]
	private Color[] cpuColorArray;

	private GameManager gm;

	[Header ("肉を食べたら、スケーリング")]
	[SerializeField]
	public float ScaleTime = 0.25f;

	[SerializeField]
	public float ScaleFactor = 1.2f;

	[SerializeField]
	public LeanTweenType ScaleEaseType = LeanTweenType.easeOutSine;

	private void Awake()
	{
		if (player == null)
		{
			Debug.LogErrorFormat ("player is null.");
		}

		if (prefabCPU == null)
		{
			Debug.LogErrorFormat ("prefabCPU is null.");
		}

		if (spwarnPoints == null)
		{
			Debug.LogErrorFormat ("spwarnPoints is null.");
		}

		if (cpuArray == null)
		{
			Debug.LogErrorFormat ("cpuArray is null.");
		}

		if (UsedNamesData == null)
		{
			Debug.LogErrorFormat ("UsedNamesData is null.");
		}

		// The missing-asset log above does not stop execution, so this line still needs
		// UsedNamesData to be set.
		namesInx = new int[UsedNamesData.Names.Length];

		ShuffleIndex ();

		SetupCpu ();
	}

	/// <summary>
	/// Every spawn point is hidden, and CPU i is moved to child i. Points beyond the CPU count are
	/// only hidden, and CPUs beyond the point count keep their position.
	/// </summary>
	private void SetupCpu()
	{
		int numChilds = spwarnPoints.transform.childCount;
		for (int childInx = 0; childInx < numChilds; childInx++)
		{
			Transform point = spwarnPoints.transform.GetChild (childInx);
			GameObject objPoint = point.gameObject;
			if (objPoint != null)
			{
				objPoint.SetActive (false);
			}

			if (childInx < cpuArray.Length)
			{
				Vector3 spwawnPosition = objPoint.transform.position;
				cpuArray [childInx].transform.position = spwawnPosition;
			}
		}
	}

	/// <summary>
	/// Fills 0..n-1 and then performs a Fisher–Yates shuffle. The integer Range excludes i + 1, so
	/// each swap partner comes from 0..i.
	/// </summary>
	private void ShuffleIndex()
	{
		int len = namesInx.Length;
		for (int i = 0; i < len; i++)
		{
			namesInx [i] = i;
		}

		int random = 0;
		int temp = 0;
		for (int i = len-1; i >= 0; i--)
		{
			random = UnityEngine.Random.Range (0, i + 1);
			temp = namesInx [i];
			namesInx [i] = namesInx [random];
			namesInx [random] = temp;
		}
	}

	public string GetRandomName(int from)
	{
		// Both indices are clamped, so an out-of-range slot such as -1 reads slot 0 instead of
		// throwing.
		from = Mathf.Clamp (from, 0, namesInx.Length - 1);

		int inx = Mathf.Clamp (namesInx [from], 0, UsedNamesData.Names.Length - 1);

		return UsedNamesData.Names [inx];
	}

	/// <summary>
	/// The name order is reshuffled, and CPUs are shown, only while gm.IsGaming. cpuColorArray
	/// needs at least as many entries as cpuArray.
	/// </summary>
	public void Initialize()
	{
		gm = GameManager.Instance;

		if (gm.IsGaming)
		{
			ShuffleIndex ();
		}

		player.Initialize (playerColor);

		int i = 0;
		foreach (var cpu in cpuArray)
		{
			cpu.Initialize (cpuColorArray [i], gm.IsGaming);
			i++;
		}
	}

	public void OnUpdate()
	{
		player.OnUpdate ();

		foreach (var cpu in cpuArray)
		{
			cpu.OnUpdate ();
		}
	}

	public void OnLateUpdate()
	{
		CpuRefreshAction ();
	}

	/// <summary>
	/// ID 0 is the player, and ID n ≥ 1 is cpuArray[n - 1], matching the IDs Initialize gives from
	/// sibling order.
	/// </summary>
	public void AddKillCounterFromID(int id)
	{
		if (id == 0)
		{
    		player.Data.KillCounter++;
			return;
		}

        int inx = id - 1;
    	cpuArray[inx].Data.KillCounter++;
	}

	private void ApplyConfig()
	{
		player.ApplyConfig ();

		foreach (var cpu in cpuArray)
		{
			cpu.ApplyConfig ();
		}
	}

	public bool CheckStageClear()
	{
		// True once every CPU is off stage; with no CPUs at all it is also true.
		return cpuArray.All (x => !x.IsStage);
	}

	/// <summary>
	/// Each CPU re-targets the nearest item on every late update.
	/// </summary>
	public void CpuRefreshAction()
	{
		bool cpuFirst = false;

		foreach (var cpu in cpuArray)
		{
			cpu.ActionItemFirst (cpuFirst);
		}
	}

	public void CheckItemFirst()
	{
		foreach (var cpu in cpuArray)
		{
			cpu.ActionItemFirst (true);
		}
	}

    private void OnValidate()
    {
		if (Application.isPlaying)
		{
	    	ApplyConfig ();
		}
    }
}
