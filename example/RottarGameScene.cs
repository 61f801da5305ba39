/*
 * Builds the whole RottarGame object tree and fills in the cross-references the game's components
 * need. The host installs it as SceneManager.sceneBuilder, and SceneManager.EndOfFrame calls it
 * with the scene's name. EndOfFrame runs it with PlayerLoop.loading set, so no Awake runs while
 * fields are still being filled; once it returns, every root is woken, and Start follows on the
 * next frame. The ring template mapObject is built first, kept inactive and cloned three times
 * under mapRoot. The player, core, canvas buttons, game-over panel, count-down and overlay follow,
 * each made by Add or AddButton and then linked to the core.
 */
using System;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the scene RottarGame from the game's classes, with the fields that the editor's scene file would set.
/// </summary>
public static class RottarGameScene
{
    const float radius = 1.5f;

    public static void Build(string sceneName)
    {
        var camera = Add<Camera>("MainCamera");
        // The stub camera projects along +z without rotation, so from z = -10 the ring pieces,
        // between z = -1.5 and 1.5, lie about 8.5 to 11.5 units ahead.
        camera.transform.position = new Vector3(0, 2, -10);
        Add<AppLovinADManager>("AppLovinADManager");
        // The stub PlaylistController returns this AudioSource as its ActiveAudioSource.
        Add<PlaylistController>("PlaylistController").gameObject.AddComponent<AudioSource>();

        // An inactive ring of 8 pieces round a circle; the player stands over piece 0.
        var mapObject = new GameObject("mapObject");
        var map = mapObject.AddComponent<RottarMapBase>();
        map.blockMaterial = new Material { name = "blockMaterial" };
        map.throwMaterial = new Material { name = "throwMaterial" };
        // Angle i·45° puts piece i on the circle, so i = 0 sits at (0, 0, 1.5) and i = 2 at (1.5,
        // 0, 0). Each piece is also yawed by its angle, so the 1.25-wide side of its box runs
        // along the circle.
        map.mapList = Enumerable.Range(0, 8).Select(i =>
        {
            var piece = new GameObject("piece_" + i);
            piece.transform.SetParent(mapObject.transform);
            var angle = i * 45f;
            piece.transform.localPosition = new Vector3(radius * MathF.Sin(angle * MathF.PI / 180), 0, radius * MathF.Cos(angle * MathF.PI / 180));
            piece.transform.localEulerAngles = new Vector3(0, angle, 0);
            piece.AddComponent<Renderer>();
            piece.AddComponent<BoxCollider>().size = new Vector3(1.25f, 0.2f, 0.8f);
            return piece;
        }).ToArray();
        // Kept inactive so the template's own pieces neither collide (physics sees only active
        // objects) nor run; the clones copy this inactive state and are switched on one by one
        // below, after their fields are set.
        mapObject.SetActive(false);

        // The first three rings are passable, so the first jumps are safe.
        var mapRoot = new GameObject("mapRoot").transform;
        var rings = Enumerable.Range(0, 3).Select(i =>
        {
            // Instantiate remaps mapList to the clone's own pieces, so each ring refers to its own
            // eight children, not the template's.
            var ring = UnityEngine.Object.Instantiate(mapObject, mapRoot).GetComponent<RottarMapBase>();
            ring.nonCreate = true;
            // Rings sit 1.5 apart, at y = 0, 1.5 and 3.
            ring.transform.position = new Vector3(0, i * 1.5f, 0);
            ring.gameObject.SetActive(true);
            return ring;
        }).ToArray();

        var player = Add<RottarPlayer>("RottarPlayer");
        // The collider's bottom is 0.1 + 0.5 - 1/2 = 0.1, exactly the top of piece 0 of ring 0 (0
        // + 0.2/2), and x = 0 lies within that piece's box, so if physics moves the player it
        // lands on that piece at once.
        player.transform.position = new Vector3(0, 0.1f, radius);
        player.rig = player.gameObject.AddComponent<Rigidbody>();
        var col = player.gameObject.AddComponent<BoxCollider>();
        col.center = new Vector3(0, 0.5f, 0);
        col.size = new Vector3(0.5f, 1f, 0.5f);
        player.col = col;
        player.anim = player.gameObject.AddComponent<Animator>();
        player.playerMesh = Add<Renderer>("playerMesh", player.transform);
        player.startPoint = new GameObject("startPoint");
        player.startPoint.transform.SetParent(player.transform);
        player.startPoint.transform.localPosition = new Vector3(0, 0.05f, 0);
        player.deadEffect = new GameObject("deadEffect");
        player.deadEffect.transform.SetParent(player.transform);
        player.deadEffect.SetActive(false);
        player.state = RottarPlayer.STATE.WAIT;
        player.currentMap = rings[0];
        // Bits 20 and 21, so ground checks see both layers and hit checks only layer 21.
        player.groundLayer = (1 << 20) | (1 << 21);
        player.hitLayer = 1 << 21;
        // Rises 2 over the ring: past the ring 1.5 above, short of the one above that.
        player.jumpPower = 6.3f;
        player.checkDownLength = 0.6f;
        player.checkUpLength = 0.5f;

        var core = Add<RottarCore>("RottarCore");
        player.core = core;
        core.player = player;
        core.mapObject = mapObject;
        core.mapRoot = mapRoot;
        core.createCount = 3;
        core.lutList = Enumerable.Range(0, 3).Select(i => new Texture { name = "lut_" + i }).ToArray();
        core.effect = camera.gameObject.AddComponent<AmplifyColorEffect>();

        var canvas = new GameObject("Canvas").transform;
        core.titleText = Add<CanvasGroup>("titleText", canvas);
        core.startButton = AddButton("startButton", canvas);
        core.helpButton = AddButton("helpButton", canvas);
        core.reviewButton = AddButton("reviewButton", canvas);
        core.topMaxScore = Add<CanvasGroup>("topMaxScore", canvas);
        core.topMaxScoreText = Add<Text>("topMaxScoreText", core.topMaxScore.transform);
        core.scoreText = Add<Text>("scoreText", canvas);
        // Hidden sets blocksRaycasts to false, and Host.Click refuses any object with such a group
        // among its ancestors. Every button under helpView or gameOver therefore stays unclickable
        // until that flag is set true again.
        core.helpView = Hidden(Add<CanvasGroup>("helpView", canvas));
        core.gameContinueButton = AddButton("gameContinueButton", canvas);
        // Inactive, so Host.Click reports a click on it as not taken until it is switched on.
        core.gameContinueButton.gameObject.SetActive(false);

        core.gameOver = Hidden(Add<CanvasGroup>("gameOver", canvas));
        core.maxScoreText = Add<Text>("maxScoreText", core.gameOver.transform);
        core.nowScoreText = Add<Text>("nowScoreText", core.gameOver.transform);
        core.continueGaze = Add<Image>("continueGaze", core.gameOver.transform);
        core.countDownCanvas = Add<CanvasGroup>("countDownCanvas", core.gameOver.transform);
        core.continueButton = AddButton("continueButton", core.countDownCanvas.transform);
        core.gameContinueCanselButton = AddButton("gameContinueCanselButton", core.countDownCanvas.transform);
        core.retryButton = AddButton("retryButton", core.gameOver.transform);
        // This group starts at alpha 0 but keeps blocksRaycasts true, so it hides the retry button
        // without blocking clicks; CountDown gets it as retryButton.
        var retryGroup = core.retryButton.gameObject.AddComponent<CanvasGroup>();
        retryGroup.alpha = 0;
        // continueItem is true for the two count-down buttons and false for retry.
        foreach (var (button, continueItem) in new[] { (core.continueButton, true), (core.gameContinueCanselButton, true), (core.retryButton, false) })
        {
            var changer = button.gameObject.AddComponent<GameOverButtonRaycastChanger>();
            changer.core = core;
            changer.continueItem = continueItem;
            changer.img = button.GetComponent<Image>();
        }

        var countDown = Add<CountDown>("CountDown", core.countDownCanvas.transform);
        countDown.image = Add<Image>("image", countDown.transform);
        countDown.countDownText = Add<Text>("countDownText", countDown.transform);
        countDown.retryCanvasGroup = core.countDownCanvas;
        countDown.retryButton = retryGroup;
        countDown.startEvent = new UnityEvent();
        // Invoking startEvent runs StartTween on a ScaleTweenEffect attached to continueButton.
        countDown.startEvent.AddListener(core.continueButton.gameObject.AddComponent<ScaleTweenEffect>().StartTween);
        core.countDown = countDown;

        // The player's marker on the overlay UI layer.
        var overlay = new GameObject("playerOverlay", typeof(RectTransform)).AddComponent<UIController_Overlay>();
        overlay.transform.SetParent(canvas);
        overlay.targetTfm = player.transform;
        overlay.targetCamera = camera;
        overlay.gameObject.AddComponent<LayerChanger>();
        Add<Text>("playerOverlayText", overlay.transform);
    }

    /// <summary>
    /// Creates one object with one component of type T. A MonoBehaviour added during the scene load
    /// is not woken here, because TryAwake returns early while PlayerLoop.loading is set.
    /// </summary>
    static T Add<T>(string name, Transform parent = null) where T : Component, new()
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The Image is needed because Host.Click only takes a click on an object whose Image is a
    /// raycast target.
    /// </summary>
    static Button AddButton(string name, Transform parent)
    {
        var button = Add<Button>(name, parent);
        button.gameObject.AddComponent<Image>();
        return button;
    }

    /// <summary>
    /// Makes the group invisible and stops clicks through it and its children, then returns it so
    /// the call can wrap Add.
    /// </summary>
    static CanvasGroup Hidden(CanvasGroup group)
    {
        group.alpha = 0;
        group.blocksRaycasts = false;
        return group;
    }
}
