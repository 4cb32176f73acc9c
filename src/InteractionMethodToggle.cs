/*
 * Switches the player between an action view and a strategy view by enabling one of two
 * GameObjects. Between views, a separate cinematic camera is animated from one camera transform to
 * the other, and a game-over move swings it to a third pose. Each switch is a coroutine that
 * enables the cinematic camera, blends position and rotation through two animation curves, then
 * hands over to the target view and sets the cursor. ActionActive records which view is live;
 * ApplyMethod and the game-over move read it, and only completed transitions change it. Every
 * public switch is ignored while the game is paused.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;
using Resources;


public class InteractionMethodToggle : MonoBehaviour
{
    [SerializeField] public GameObject ActionMode;
    [SerializeField] public GameObject StrategyMode;
    [SerializeField] public GameObject CineCam;

    [SerializeField] public Transform ActionModeCamTransform;
    [SerializeField] public Transform StrategyModeCamTransform;
    [SerializeField] public Transform GameOverCamPosTransform;

    /// <summary>
    /// Both curves map normalised progress dt to a blend weight between start and end poses. Lerp
    /// clamps that weight to 0..1.
    /// </summary>
    public AnimationCurve PositionTransition;
    public AnimationCurve RotationTransition;
    /// <summary>
    /// Seconds per transition, since dt advances by deltaTime divided by this value each frame.
    /// </summary>
    public float transitionTime = 1;
    /// <summary>
    /// True while the action view is live. It is read to choose the view in ApplyMethod and the
    /// start pose in GameOverTransition.
    /// </summary>
    private bool ActionActive = true;


    // Start is called before the first frame update
    void Start()
    {
        // The cinematic camera is on only while a transition runs.
        CineCam.SetActive(false);
        StartCoroutine(OnStart());
    }

    IEnumerator OnStart()
    {
        // Defers setup to the end of the first frame instead of running it inside Start.
        yield return new WaitForEndOfFrame();
        ActionActive = true;
        StrategyMode.SetActive(false);
        ActionMode.SetActive(true);
        // ApplyMethod runs twice, around ToggleMenuMode; in action mode it hides the cursor as
        // the line below does.
        UIStateMgmtScript.GetSingleton().SetCursor(false, CursorLockMode.Locked);
        ApplyMethod();
        UIStateMgmtScript.GetSingleton().ToggleMenuMode(false);
        ApplyMethod();
    }

    public void SwitchToFlightMode()
    {
        // While paused the request is dropped, not queued.
        if (GameStateMgmtScript.GetSingleton().gamePaused) { return; }
        StartCoroutine(FlightModeTransition());
    }

    IEnumerator FlightModeTransition()
    {
        StrategyMode.SetActive(false);
        CineCam.SetActive(true);
        float dt = 0;
        while (dt <= 1)
        {
            CineCam.transform.position = Vector3.Lerp(StrategyModeCamTransform.position, ActionModeCamTransform.position, PositionTransition.Evaluate(dt));
            CineCam.transform.rotation = Quaternion.Lerp(StrategyModeCamTransform.rotation, ActionModeCamTransform.rotation, RotationTransition.Evaluate(dt));
            // At 60 fps with transitionTime 1, each step adds about 0.0167, so the loop runs about
            // 60 frames before dt passes 1.
            dt += Time.deltaTime / transitionTime;
            yield return new WaitForEndOfFrame();
        }
        // The mode flag flips only after the camera move ends, so ApplyMethod during the move
        // still sees strategy mode.
        ActionActive = true;
        ActionMode.SetActive(true);
        CineCam.SetActive(false);
        UIStateMgmtScript.GetSingleton().SetCursor(false, CursorLockMode.Locked);
    }


    public void SwitchToStrategy()
    {
        if (GameStateMgmtScript.GetSingleton().gamePaused) { return; }
        StartCoroutine(StrategyModeTransition());
    }

    IEnumerator StrategyModeTransition()
    {
        // Snaps the cinematic camera onto the action pose before the action view is hidden, so the
        // switch starts from the same viewpoint.
        CineCam.transform.position = ActionModeCamTransform.position;
        CineCam.transform.rotation = ActionModeCamTransform.rotation;
        ActionMode.SetActive(false);
        CineCam.SetActive(true);
        // Holds that pose for half a second before the move begins.
        yield return new WaitForSeconds(0.5f);

        float dt = 0;
        while (dt <= 1)
        {
            CineCam.transform.position = Vector3.Lerp(ActionModeCamTransform.position, StrategyModeCamTransform.position, PositionTransition.Evaluate(dt));
            CineCam.transform.rotation = Quaternion.Lerp(ActionModeCamTransform.rotation, StrategyModeCamTransform.rotation, RotationTransition.Evaluate(dt));
            dt += Time.deltaTime / transitionTime;
            yield return new WaitForEndOfFrame();
        }

        // As with the flight transition, the flag and the view change only after the move
        // completes.
        ActionActive = false;
        StrategyMode.SetActive(true);
        CineCam.SetActive(false);
        UIStateMgmtScript.GetSingleton().SetCursor(true, CursorLockMode.Confined);
    }

    public void SwitchToGameOver()
    {
        if (GameStateMgmtScript.GetSingleton().gamePaused) { return; }
        StartCoroutine(GameOverTransition());
    }
    IEnumerator GameOverTransition()
    {
        // Hides whichever view is live and starts the cinematic camera from that view's pose. The
        // blend below makes the same choice each frame through ActionActive, which this coroutine
        // never changes.
        if (ActionActive)
        {
            ActionMode.SetActive(false);
            CineCam.transform.position = ActionModeCamTransform.position;
            CineCam.transform.rotation = ActionModeCamTransform.rotation;
        }
        else
        {
            StrategyMode.SetActive(false);
            CineCam.transform.position = StrategyModeCamTransform.position;
            CineCam.transform.rotation = StrategyModeCamTransform.rotation;
        }
        CineCam.SetActive(true);
        yield return new WaitForSeconds(0.25f);

        // After the loop the cinematic camera stays on at the game-over pose, and neither view is
        // re-enabled.
        float dt = 0;
        while (dt <= 1)
        {
            CineCam.transform.position = Vector3.Lerp(ActionActive ? ActionModeCamTransform.position : StrategyModeCamTransform.position, GameOverCamPosTransform.position, PositionTransition.Evaluate(dt));
            CineCam.transform.rotation = Quaternion.Lerp(ActionActive ? ActionModeCamTransform.rotation : StrategyModeCamTransform.rotation, GameOverCamPosTransform.rotation, RotationTransition.Evaluate(dt));
            dt += Time.deltaTime / transitionTime;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Applies the view and cursor for the current ActionActive value at once, without animation,
    /// and does nothing while paused.
    /// </summary>
    void ApplyMethod()
    {
        if (GameStateMgmtScript.GetSingleton().gamePaused) { return; }
        if (ActionActive)
        {
            StrategyMode.SetActive(false);
            ActionMode.SetActive(true);
            UIStateMgmtScript.GetSingleton().SetCursor(false, CursorLockMode.Locked);
        }
        else
        {
            ActionMode.SetActive(false);
            StrategyMode.SetActive(true);
            UIStateMgmtScript.GetSingleton().SetCursor(true, CursorLockMode.Confined);
        }
    }
}
