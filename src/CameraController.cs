/*
 * Places the camera from a stored base pose: Initialize copies the local pose of the title or game
 * anchor and stores it as the base, and OnUpdate rebuilds the pose from that base plus the shake
 * object's local offset and rotation and the target's local position. DoShake starts a one-off
 * shake through the EZCameraShake shaker.
 */
using UnityEngine;

// カメラ制御.
public class CameraController : MonoBehaviour
{
    [SerializeField]

    // 顔を追跡する用.
    private GameObject objTarget = null;

    [SerializeField]

    // シェイク用.
    private GameObject objShake = null;

    [SerializeField]
    // ゲーム用のカメラ.
    private GameObject objGame = null;

    [SerializeField]
    // タイトル用のカメラ.
    private GameObject objTitle = null;

    // ゲーム用のローカルポジション.
    private Vector3 basePos;

    // ゲーム用の回転.
    private Vector3 baseEulerAngles;

    // 起動確認.
    private void Awake()
    {
        if (objTarget == null)
        {
            Debug.LogErrorFormat("objTarget is null.");
        }
        if (objShake == null)
        {
            Debug.LogErrorFormat("objShake is null.");
        }
        if (objGame == null)
        {
            Debug.LogErrorFormat("objGame is null.");
        }
        if (objTitle == null)
        {
            Debug.LogErrorFormat("objTitle is null.");
        }

        // ゲーム用の値を保存.
        basePos = transform.localPosition;
        // Storing the pose placed in the scene gives OnUpdate a base even before Initialize is
        // called.
        baseEulerAngles = transform.localEulerAngles;
    }

    // タイトルの場合はタイトル用カメラにする.
    public void Initialize(bool isTitle = false)
    {
        if (isTitle)
        {
            SetTitleCamera();
        }
        else
        {
            SetGameCamera();
        }
    }

    // ゲーム用のカメラ.
    private void SetGameCamera()
    {
        // ローカルポジション、ローカル回転方式.
        transform.localPosition = objGame.transform.localPosition;
        transform.localEulerAngles = objGame.transform.localEulerAngles;

        // 新しい値を保存.
        basePos = transform.localPosition;
        baseEulerAngles = transform.localEulerAngles;
    }

    // タイトルカメラ.
    private void SetTitleCamera()
    {
        // ローカルポジション、ローカル回転方式.
        transform.localPosition = objTitle.transform.localPosition;
        transform.localEulerAngles = objTitle.transform.localEulerAngles;

        // 新しい値を保存.
        basePos = transform.localPosition;
        baseEulerAngles = transform.localEulerAngles;
    }

    // テスト用のセットシェイク.
    public void TestKeyDoShake(KeyCode key)
    {
        if (Input.GetKeyDown(key))
        {
            // A key press shakes with factor 1, giving both magnitudes 10.
            DoShake(1);
        }
    }

    // シェイク.
    public void DoShake(float factor)
    {
        // 基本値.
        const float magnitudePosition = 10;
        const float magnitudeRotation = 10;
        const float roughness = 0.1f;
        const float fadeOutTime = 0.5f;

        const float minFactor = 0.5f;

        // Factors below 0.5 are raised to 0.5: 0.2 gives 5 for both magnitudes and 2 gives 20,
        // while roughness and fade-out stay fixed.
        if (factor < minFactor)
        {
            factor = minFactor;
        }

        EZCameraShake.CameraShaker.Instance.ShakeOnce
            (
            magnitudePosition * factor,
            magnitudeRotation * factor,
            roughness,
            fadeOutTime
            );
    }

    // 更新処理.
    public void OnUpdate()
    {
        // Offsets are summed fresh every call, so objShake and objTarget only move their own local
        // transforms; the rotation adds only the shake's Euler angles.
        transform.localPosition = basePos + objShake.transform.localPosition + objTarget.transform.localPosition;
        transform.localEulerAngles = baseEulerAngles + objShake.transform.localEulerAngles;
    }
}
