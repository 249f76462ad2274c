/*
 * These tests start the QuotaControl plug-in once, as BepInEx would, then build each case in the
 * stubbed game through Level. Level resets the SemiFunc flags, creates the shop catalogue,
 * optionally buys the module, builds the level and activates its extraction point. Press then aims
 * the local camera at the bollard's button and holds Grab for one frame. Results are read back
 * through object names, extraction point states, Sound play counts, the list of raised Photon
 * events and the console output captured in log.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Photon.Pun;
using Photon.Realtime;
using QuotaControl;
using QuotaControl.Domain;
using UnityEngine;
using Xunit;

// One scene per process: the tests of this one class run one at a time, each from a cleared scene.
public class JobTests
{
    /// <summary>
    /// Name the tests look up with GameObject.Find: a null result means the bollard was not placed.
    /// </summary>
    private const string Bollard = "Quota Control - Confirmation Bollard";
    /// <summary>
    /// Each Level call points Console at this writer, and xUnit makes a new instance per test, so
    /// Logged counts messages from the whole test, across both of its Level calls.
    /// </summary>
    private readonly StringWriter log = new StringWriter();

    // As BepInEx does, the plug-in is started once.
    static JobTests()
    {
        // A static constructor runs once per type, so every test shares this single plug-in
        // component.
        GameObject manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        manager.AddComponent<Plugin>();
    }

    // The game: the shop, the purchase, the generated level (changed before it runs), its point active.
    private ExtractionPoint Level(bool module = true, int haul = 5000, Action change = null)
    {
        Scene.Clear();
        Console.SetOut(log);
        SemiFunc.level = true;
        SemiFunc.multiplayer = false;
        SemiFunc.masterClient = true;
        ExtractionPoint.levelHaul = haul;
        new GameObject("Stats Manager").AddComponent<StatsManager>();
        // One frame lets StatsManager.Start fill the catalogue before anything reads it or a
        // purchase is made.
        Scene.Run(1);
        if (module) StatsManager.instance.ItemPurchase(ModuleRegistrationPatch.AssetName);
        new GameObject("Level Generator").AddComponent<LevelGenerator>();
        Scene.Run(1);
        // The change runs after LevelGenerator.Start has built the floor, point and platform but
        // before the next frame, so the built level is altered before any later frame sees it.
        change?.Invoke();
        Scene.Run(1);
        ExtractionPoint point = GameObject.Find("Extraction Point").GetComponent<ExtractionPoint>();
        // With the default haul of 5000 the goal of 4000 is already met; a haul of 3999 falls one
        // short.
        point.Activate(4000);
        Scene.Run(40);
        return point;
    }

    private static void Press()
    {
        Transform button = GameObject.Find("Button interaction surface").transform;
        Transform eye = PlayerController.instance.playerAvatarScript.localCamera.transform;
        // The eye stands 1.2 units from the button, against its parent's forward, and is then
        // turned to look straight at it.
        eye.position = button.position - button.parent.forward * 1.2f;
        eye.rotation = Quaternion.LookRotation(button.position - eye.position, Vector3.up);
        SemiFunc.keyDown = InputKey.Grab;
        Scene.Run(1);
        // Grab is held for exactly one frame, so InputDown reports it in only one Update; the two
        // later frames let results settle.
        SemiFunc.keyDown = null;
        Scene.Run(2);
    }

    private static bool LampGreen() =>
        GameObject.Find("Status LED").GetComponent<MeshRenderer>().sharedMaterial.color.g > .5f;

    /// <summary>
    /// The message is a regular expression, counted over all output captured so far in this test.
    /// </summary>
    private int Logged(string message) => Regex.Matches(log.ToString(), message).Count;

    [Fact]
    public void BollardStandsOnTheFloorBesideALevelPlatformOnly()
    {
        ExtractionPoint point = Level();
        Transform bollard = GameObject.Find(Bollard).transform;
        // The floor's top is at y 0, because its centre is at -.5 and its height is 1.
        Assert.InRange(bollard.position.y, 0f, .05f);
        // The platform mesh is 2.5 wide, so its edge is at local z -1.25; a smaller z puts the
        // bollard past that edge on the ramp's side, where the ramp sits at -1.8.
        Assert.True(point.platform.InverseTransformPoint(bollard.position).z < -1.25f);

        // With level false, RunIsShop returns true, and no bollard is expected.
        Level(change: () => SemiFunc.level = false);
        Assert.Null(GameObject.Find(Bollard));
    }

    [Fact]
    public void PlacementErrorsAreLoggedOnceWhileRetrying()
    {
        // Without the floor there is nowhere to stand, and 250 frames of retries must still log
        // only once.
        Level(change: () => UnityEngine.Object.Destroy(GameObject.Find("Floor")));
        Scene.Run(250);
        Assert.Null(GameObject.Find(Bollard));
        Assert.Equal(1, Logged("No clear stand position"));

        // The platform's mesh is renamed away from "Extraction Point", so it no longer counts as
        // the chassis.
        Level(change: () => GameObject.Find("Platform").GetComponent<MeshFilter>().sharedMesh.name = "Crate");
        Scene.Run(250);
        Assert.Equal(1, Logged("Extraction chassis mesh missing"));
    }

    [Fact]
    public void PointIsHeldOnlyWhileTheModuleIsOwned()
    {
        ExtractionPoint point = Level();
        // With the module owned, the point stays Active 100 frames after activation even though
        // 5000 meets the goal of 4000; without it, the stub's own Update moves on to Success.
        Scene.Run(60);
        Assert.Equal(ExtractionPoint.State.Active, point.currentState);
        Assert.Equal(ExtractionPoint.State.Success, Level(module: false).currentState);
    }

    [Fact]
    public void PressConfirmsWhenTheHaulIsReachedAndCancelsWhenShort()
    {
        ExtractionPoint point = Level();
        Assert.False(LampGreen());
        Press();
        Assert.Equal(ExtractionPoint.State.Success, point.currentState);
        Assert.True(LampGreen());

        point = Level(haul: 3999);
        Press();
        Assert.Equal(1, point.soundCancel.plays);
        Assert.Equal(ExtractionPoint.State.Active, point.currentState);
    }

    [Fact]
    public void ClientPressGoesToTheHostAndItsFeedbackComesBack()
    {
        ExtractionPoint point = Level();
        PhotonNetwork.Raised.Clear();
        SemiFunc.multiplayer = true;
        SemiFunc.masterClient = false;
        Press();
        // A client's press must raise exactly one event, addressed to the master client, and must
        // leave the local state unchanged.
        var (confirm, host) = Assert.Single(PhotonNetwork.Raised);
        Assert.Equal(ReceiverGroup.MasterClient, host);
        Assert.Equal(ExtractionPoint.State.Active, point.currentState);

        // masterClient is true only while the event is received, so the receiving side acts as
        // host, as Program.cs does.
        SemiFunc.masterClient = true;
        PhotonNetwork.NetworkingClient.Receive(confirm);
        SemiFunc.masterClient = false;
        // Only stateSetTo is checked, because no Update has run since the host took the event to
        // move it into currentState.
        Assert.Equal(ExtractionPoint.State.Success, point.stateSetTo);
        var (press, others) = PhotonNetwork.Raised[1];
        Assert.Equal(ReceiverGroup.Others, others);
        int plays = point.soundButton.plays;
        // The second raised event, sent to Others, is handed back and must play the button sound
        // once more.
        PhotonNetwork.NetworkingClient.Receive(press);
        Assert.Equal(plays + 1, point.soundButton.plays);
    }

    [Fact]
    public void ModuleIsRegisteredAndOwningItEnablesQuotaControl()
    {
        Level(module: false);
        Item module = StatsManager.instance.itemDictionary[ModuleRegistrationPatch.AssetName];
        GameObject source = StatsManager.instance.itemDictionary["Item Upgrade Player Energy"].prefab;
        Assert.Equal("Quota Control", module.itemName);
        // The module's copied Mesh renderers, inactive ones included, must all be disabled.
        Assert.All(module.prefab.transform.Find("Mesh").GetComponentsInChildren<MeshRenderer>(true),
            renderer => Assert.False(renderer.enabled));
        Assert.NotNull(module.prefab.transform.Find("Quota Control - Installation Module").Find("Case"));
        // Exactly one non-trigger collider is allowed, and it must sit on the prefab root and
        // share its physics material with the energy item's collider.
        Collider collider = Assert.Single(module.prefab.GetComponentsInChildren<Collider>(true), c => !c.isTrigger);
        Assert.Same(module.prefab, collider.gameObject);
        Assert.Same(source.GetComponentsInChildren<Collider>(true)[0].sharedMaterial, collider.sharedMaterial);
        Assert.NotNull(module.prefab.GetComponent<PhysGrabObjectCollider>());

        Assert.False(TeamControl.Enabled);
        StatsManager.instance.ItemPurchase(module.itemAssetName);
        Assert.True(TeamControl.Enabled);
    }

    [Fact]
    public void ConfirmNeedsEveryConditionAndAHaulAtTheGoal()
    {
        // This is a pure check: all flags true with 4000 and 4000 and the last flag false gives
        // true. Each other assertion changes one argument, so an amount exactly at the goal is
        // enough, and lowering the second amount to 3999 fails.
        Assert.True(ExtractionRules.CanConfirm(true, true, true, 4000, 4000, true, false));
        Assert.False(ExtractionRules.CanConfirm(false, true, true, 4000, 4000, true, false));
        Assert.False(ExtractionRules.CanConfirm(true, false, true, 4000, 4000, true, false));
        Assert.False(ExtractionRules.CanConfirm(true, true, false, 4000, 4000, true, false));
        Assert.False(ExtractionRules.CanConfirm(true, true, true, 4000, 3999, true, false));
        Assert.False(ExtractionRules.CanConfirm(true, true, true, 4000, 4000, false, false));
        Assert.False(ExtractionRules.CanConfirm(true, true, true, 4000, 4000, true, true));
    }
}
