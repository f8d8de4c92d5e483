/*
 * Shows a floating score for one hit and credits that score to the in-game menu once per use.
 * StartRising registers the text, fades and grows the mesh and tweens it upward. When the rise
 * ends, or for the owner player when the arrow camera returns and returnDelay passes,
 * MoveToIngameMenu switches to MovingToIngameMenu. LateUpdate then eases the text toward the
 * matching score display until it is absorbed. ReturnToPool may run at any point after
 * StartRising: it credits any score not yet added, stops tweens, pending invokes and the event
 * subscription, and hands the object back to its pool.
 */
using UnityEngine;

public class ScoreText : MonoBehaviour
{
    #region Private Fields
    /// <summary>
    /// Child named TextMesh, found in Awake; its scale and colour are tweened apart from the root,
    /// which carries the rise and the move to the menu.
    /// </summary>
    private Transform textMeshTransform;
    private TextMesh textMesh;
    private TextMesh textMeshShadow;
    private GoTween riseTween;
    /// <summary>
    /// The mesh colour read in Awake, which each StartRising fades in to, even when a returned text
    /// was stopped halfway through its fade.
    /// </summary>
    private Color originalColor;
    /// <summary>
    /// Set only by BeAbsorbedByIngameMenu so ReturnToPool does not add the score a second time;
    /// cleared before the object goes back to the pool.
    /// </summary>
    private bool addedToIngameMenu;
    private new Transform transform;
    #endregion

    #region Properties and Events
    public int score { get; set; }

    public float returnDelay { get; set; }

    public string text { get; set; }

    public float risingSpeed { get; set; }
    public float growDuration { get; set; }
    public float fadeOutTime { get; set; }
    public float largeScale { get; set; }
    public float smallScale { get; set; }
    public float fadeOutEndValue { get; set; }

    public bool isOwnerPlayer { get; set; }

    public float riseDuration { get; set; }
    public float riseDistance { get; set; }

    public ArrowTarget arrowTarget { get; set; }

    /// <summary>
    /// Inactive between uses, Rising from StartRising until the move is triggered,
    /// MovingToIngameMenu while LateUpdate pulls the text to the score display.
    /// </summary>
    private enum State
    {
        Inactive,
        Rising,
        MovingToIngameMenu
    }

    private State state;
    #endregion

    #region Main
    private void Awake()
    {
        transform = base.transform;

        // Expects a child TextMesh holding a grandchild TextMeshShadow; if either is missing Find
        // returns null and the following lines throw.
        textMeshTransform = transform.Find("TextMesh");
        textMeshTransform.localScale = Vector3.one;

        textMesh = textMeshTransform.GetComponent<TextMesh>();
        textMeshShadow = textMeshTransform.Find("TextMeshShadow").GetComponent<TextMesh>();
        originalColor = textMeshTransform.GetComponent<Renderer>().material.color;
    }

    private void ChangeToState(State newState)
    {
        state = newState;
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Repeated calls, or a delayed Invoke arriving after the text was returned, do nothing. The
    /// rise tween is destroyed so it stops moving the transform while LateUpdate lerps it.
    /// </summary>
    public void MoveToIngameMenu()
    {
        // Make sure we're not yet removed
        if (state != State.Rising)
            return;

        ChangeToState(State.MovingToIngameMenu);

        if (riseTween != null)
        {
            riseTween.destroy();
            riseTween = null;
        }
    }

    /// <summary>
    /// While the text is still rising, this schedules the move after returnDelay seconds;
    /// ReturnToPool cancels that pending call.
    /// </summary>
    private void OnPlayerCameraReturned()
    {
        if (state == State.Rising)
            Invoke("MoveToIngameMenu", returnDelay);
    }

    public void ReturnToPool()
    {
        if (state == State.Inactive)
            return;

        CancelInvoke();

        // A text returned before reaching the menu still credits its score here.
        if (!addedToIngameMenu)
        {
            if (isOwnerPlayer)
                IngameMenu.instance.AddToAllyScore(score);
            else
                IngameMenu.instance.AddToOpponentScore(score);
        }

        Go.killAllTweensWithTarget(textMeshTransform);

        if (riseTween != null)
        {
            riseTween.destroy();
            riseTween = null;
        }

        if (isOwnerPlayer)
            ArcherPlayer.instance.OnArcherArrowCameraReturned -= OnPlayerCameraReturned;

        ChangeToState(State.Inactive);

        addedToIngameMenu = false;

        var poolableObject = GetComponent<PoolableObject>();
        poolableObject.objectPool.Return(this.gameObject);

        Singletons.scoreTextManager.Deregister(this);
    }

    /// <summary>
    /// Credits the score and marks it added before ReturnToPool, which then skips its own
    /// crediting.
    /// </summary>
    private void BeAbsorbedByIngameMenu()
    {
        if (isOwnerPlayer)
            IngameMenu.instance.AddToAllyScore(score);
        else
            IngameMenu.instance.AddToOpponentScore(score);

        addedToIngameMenu = true;

        ReturnToPool();
    }

    /// <summary>
    /// ScreenToWorldPoint reads z as the distance in world units in front of scoreTextCamera.
    /// </summary>
    public void SetScreenPoint(Vector3 screenPoint)
    {
        screenPoint.z = 2; // To ensure that we're far away but still in front of any environment

        this.transform.position = Singletons.scoreTextCamera.ScreenToWorldPoint(screenPoint);

        this.transform.rotation = Quaternion.Euler(0, 180, 0);
    }

    /// <summary>
    /// The target is recomputed every frame from the menu's current screen position. At 60 frames
    /// per second Time.deltaTime * 10 is about 0.17, so roughly 17% of the remaining gap closes
    /// each frame; once closer than 0.1 world units the text is absorbed.
    /// </summary>
    private void LateUpdate()
    {
        if (state == State.MovingToIngameMenu)
        {
            Vector3 scoreScreenPosition;

            if (isOwnerPlayer)
                scoreScreenPosition = Singletons.scoreTextCamera.ScreenToWorldPoint(IngameMenu.instance.playerScoreScreenPosition);
            else
                scoreScreenPosition = Singletons.scoreTextCamera.ScreenToWorldPoint(IngameMenu.instance.opponentScoreScreenPosition);

            transform.position = Vector3.Lerp(transform.position, scoreScreenPosition, Time.deltaTime * 10);

            float distance = Vector3.Distance(scoreScreenPosition, transform.position);

            if (distance < 0.1f)
                BeAbsorbedByIngameMenu();
        }
    }

    /// <summary>
    /// The text and tween properties must be set before this call; Register here is undone by
    /// Deregister in ReturnToPool.
    /// </summary>
    public void StartRising()
    {
        Singletons.scoreTextManager.Register(this);

        textMesh.text = textMeshShadow.text = text;

        // The mesh starts out transparent
        textMeshTransform.GetComponent<Renderer>().material.color =
            new Color(originalColor.r, originalColor.g, originalColor.b, 0);

        // Fade it in in the beginning of the grow
        Go.to(textMeshTransform, growDuration * 0.25f, new GoTweenConfig().
            materialColor(originalColor, GoMaterialColorType.Color));

        // Grow the mesh a bit
        textMeshTransform.localScale = Vector3.one;
        // Scale is reset to one before tweening to largeScale, so a pooled text does not start
        // from its previous size.
        Go.to(textMeshTransform, growDuration, new GoTweenConfig().
            scale(largeScale).setEaseType(GoEaseType.ElasticOut));

        // Get the screen position of our mesh
        Vector3 screenPosition = Singletons.scoreTextCamera.WorldToScreenPoint(transform.position);

        // Move our mesh to the screen relative distance to the camera, to get the size right
        transform.position = Singletons.scoreTextCamera.ScreenToWorldPoint(screenPosition);

        // Stop short of the edges so we don't go off-screen
        Vector3 risePosition = transform.position + new Vector3(0, riseDistance, 0);
        Vector3 risePositionScreenPoint = Singletons.scoreTextCamera.WorldToScreenPoint(risePosition);
        // Keeps the target inside the middle 80% of the screen: on a 1000 px wide screen x stays
        // between 100 and 900. z is left untouched, so the point keeps its depth from the camera.
        risePositionScreenPoint.x = Mathf.Clamp(risePositionScreenPoint.x, 0.1f * Screen.width, 0.9f * Screen.width);
        risePositionScreenPoint.y = Mathf.Clamp(risePositionScreenPoint.y, 0.1f * Screen.height, 0.9f * Screen.height);
        risePosition = Singletons.scoreTextCamera.ScreenToWorldPoint(risePositionScreenPoint);

        // Clearing riseTween on completion means MoveToIngameMenu and ReturnToPool find it null
        // and skip destroying it.
        riseTween = Go.to(transform, riseDuration, new GoTweenConfig().
            position(risePosition).setEaseType(GoEaseType.CubicOut).onComplete(t =>
            {
                riseTween = null;

                // Opponent texts always move to the ingame menu; player texts only when the game allows it
                if (!isOwnerPlayer || Singletons.gameManager.ShouldPlayerScoreTextsAutoMoveToIngameMenu())
                    MoveToIngameMenu();
            }));

        // Player texts that did not move on completion wait for this event; ReturnToPool removes
        // the handler.
        if (isOwnerPlayer)
            ArcherPlayer.instance.OnArcherArrowCameraReturned += OnPlayerCameraReturned;

        // Set last, because MoveToIngameMenu ignores every call until the state is Rising.
        ChangeToState(State.Rising);
    }
    #endregion
}
