/*
 * Initialize enables psKusa, restarts it from time zero with its children, and plays it.
 */
using UnityEngine;

public class FieldManager : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem psKusa = null;

    // 起動確認.
    private void Awake()
    {
        if (psKusa == null)
        {
            Debug.LogErrorFormat("psKusa is null.");
        }
    }

    // 初期化処理.
    public void Initialize()
    {
        psKusa.gameObject.SetActive(true);
        psKusa.Simulate(0f, true, true);
        psKusa.Play();
    }
}
