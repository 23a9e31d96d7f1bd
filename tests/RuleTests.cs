/*
 * Starts the plugin as single player, client or host and checks what counts toward the bin, how
 * emptying is confirmed, where the bin lands and how network messages are handled. Results are
 * read from the bin label, the HUD lines in Output, BinAt and the last sent message.
 */
using System.IO;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The rules and branches the jobs rest on.
public class RuleTests : PluginTest
{
    // What the bin takes
    [Fact]
    public void Bin_TakesLooseItems_AndValuablesOnlyWhileAllowed()
    {
        Start(Role.Single);
        Game.Item("Grenade", InBin);
        Game.Valuable("Vase", InBin);
        Game.Item("Cart", InBin).gameObject.AddComponent<PhysGrabCart>();
        Game.Item("Head", InBin).gameObject.AddComponent<PlayerDeathHead>();
        Game.Item("Enemy", InBin).gameObject.AddComponent<EnemyRigidbody>();
        new GameObject("Player").AddComponent<PlayerAvatar>();
        Game.Item("Arm", InBin).transform.SetParent(Object.FindObjectsByType<PlayerAvatar>(FindObjectsSortMode.None)[0].transform, true);
        Game.Item("Held", InBin).grabbed = true;
        // Edge sits 0.57 m off centre, and the label counts two, so only the grenade and vase
        // count.
        Game.Item("Edge", InBin + new Vector3(0.57f, 0f, 0f));
        Frames.Run(0.4f);
        Assert.Equal("KUKA\n2 tárgy\nÜrítés: DEL", Label.text);

        // With valuables disallowed, the count drops from 2 to 1 after another 0.4 s.
        plugin.Config.Set("AllowValuables", "false");
        Frames.Run(0.4f);
        Assert.Equal("KUKA\n1 tárgy\nÜrítés: DEL", Label.text);
    }

    // Emptying
    [Fact]
    public void Empty_HintsOnlyUnderTenMetres_AndSaysWhenTheBinIsEmpty()
    {
        Start(Role.Single);
        // From 11 m nothing prints, while from 5 m the move-closer hint appears.
        Look(InBin, fromZ: -11f);
        Press("delete");
        Assert.DoesNotContain("HUD:", Output);
        Look(InBin, fromZ: -5f);
        Press("delete");
        Assert.Contains("HUD: Menj közelebb a kukához!", Output);

        // At the bin with nothing in it, the press reports an empty bin instead of asking for
        // confirmation.
        Look(InBin);
        Press("delete");
        Assert.Contains("HUD: A kuka üres - tegyél bele valamit, amit ki akarsz dobni.", Output);
    }

    [Fact]
    public void Empty_ConfirmExpiresAfterFiveSeconds_ChatOrAKeyTheKeyboardLacksDoNothing()
    {
        Start(Role.Single);
        Game.Item("Grenade", InBin);
        Press("delete");
        // Five seconds between presses lets the first confirmation lapse, so the second press
        // prompts again.
        Frames.Run(5f);
        Press("delete");
        Assert.Equal(2, Output.Split("HUD: Biztosan kidobod?").Length - 1);
        Frames.Run(6f);

        // Neither a press with chat active nor one under an EmptyKey that names no key prompts or
        // empties, and the grenade remains.
        ChatManager.instance.chatActive = true;
        Press("delete");
        ChatManager.instance.chatActive = false;
        plugin.Config.Set("EmptyKey", "nosuchkey");
        Press("delete");
        Assert.Equal(2, Output.Split("HUD: Biztosan kidobod?").Length - 1);
        Assert.Single(Object.FindObjectsByType<PhysGrabObject>(FindObjectsSortMode.None));
    }

    [Fact]
    public void Empty_InTheShop_KeepsTheStats()
    {
        Start(Role.Single);
        Game.InShop = true;
        Game.Item("Grenade", InBin);
        Press("delete");
        // The second press confirms, and StatsManager still holds one entry afterwards.
        Press("delete");
        Assert.Contains("HUD: Kidobva: 1 tárgy.", Output);
        Assert.Single(StatsManager.instance.items);
    }

    // Placement
    [Fact]
    public void Spawn_PassesOverASpotBlockedByAWallOrNearAMarker()
    {
        Start(Role.Single, level: false);
        Game.Level(0f, 0f, 0f);
        Game.Box("Pillar", new Vector3(1.4f, 1f, 0f), new Vector3(0.2f, 2f, 0.2f));
        new GameObject("Marker").AddComponent<ItemVolume>().transform.position = new Vector3(-1.4f, 0f, 0f);
        // Both blocked spots lie 1.4 m from the origin, and so does (0.99, 0, 0.99), since 0.99² +
        // 0.99² is about 1.4².
        Frames.Run(1.1f);
        Assert.Equal("(0.99, 0.00, 0.99)", BinAt);
    }

    [Fact]
    public void Spawn_SearchesAnewWhenTheSavedSpotIsBlocked()
    {
        Directory.CreateDirectory("BepInEx/config");
        // An offset of 9.6 on x counts as blocked, so the bin falls back to the searched spot.
        File.WriteAllText(ConfigPath, "[Placement]\nUseCustomPosition = true\nCustomOffsetX = 9.6\n");
        Start(Role.Single);
        Assert.Contains("Saved bin spot is blocked here, searching a free one.", Output);
        Assert.Equal("(1.40, 0.00, 0.00)", BinAt);
    }

    [Fact]
    public void Move_AimedAtAWallOrPastSixMetres_OnlyHints()
    {
        Start(Role.Single);
        // Aiming 1.6 m up only hints, and aiming at floor at z 6.5 leaves the bin and the saved
        // setting unchanged.
        Look(new Vector3(0f, 1.6f, 12f), fromZ: 7f);
        Press("insert");
        Assert.Contains("HUD: Nézz a padlóra, oda teszem a kukát (max. 6 m).", Output);
        Look(new Vector3(0f, 0f, 6.5f));
        Press("insert");
        Assert.Equal("(1.40, 0.00, 0.00)", BinAt);
        Assert.Contains("UseCustomPosition = false", File.ReadAllText(ConfigPath));
    }

    // The network
    [Fact]
    public void Client_IgnoresAnotherTag_AndOnlyTheRequesterGetsTheMessage()
    {
        Start(Role.Client);
        // The bin stays at 1.40 on x, so the client ignored this delivery.
        PhotonNetwork.Deliver(171, 1, "RTB0", 2.5f, 0f, 3f, 90f);
        Assert.Equal("(1.40, 0.00, 0.00)", BinAt);

        // The result reaches the label, but this client prints no HUD line.
        PhotonNetwork.Deliver(174, 1, "RTB1", 1, "Box", 3, "");
        Frames.Run(0.4f);
        Assert.Equal("Kidobva:\nBox", Label.text);
        Assert.DoesNotContain("HUD:", Output);
    }

    [Fact]
    public void Host_WithTheBinOff_AnswersTheErrorToTheRequesterAlone()
    {
        Start(Role.Host);
        plugin.Config.Set("TrashBinEnabled", "false");
        // The reply carries a zero count and the error text, addressed to actor 3 alone.
        PhotonNetwork.Deliver(173, 3, "RTB1", new int[0]);
        Assert.Equal(new object[] { "RTB1", 0, "", 3, "A hostnál ki van kapcsolva a kuka." }, LastSent.data);
        Assert.Equal(new[] { 3 }, LastSent.options.TargetActors);
    }
}
