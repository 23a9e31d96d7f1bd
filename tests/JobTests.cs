/*
 * Drives the plug-in through Frames, one behaviour per test: each test starts a game in a role,
 * then presses keys, moves the camera, spawns items or delivers network events, and checks the
 * bin's place and yaw, its label, the printed HUD lines, the config file and the last event
 * raised. Event 171 carries a position, 172 asks for it, 173 carries the view IDs to empty, and
 * 174 is the host's answer after emptying.
 */
using System.IO;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// One test a job; the load job's test is LoadTest.
public class JobTests : PluginTest
{
    [Fact]
    public void Spawn_InALevelOnly_BesideTheStation_LabelledKuka()
    {
        Start(Role.Single, level: false);
        Frames.Run(2f);
        // Outside a level no bin appears, even after twenty frames.
        Assert.Null(Bin);

        NewLevel(2f, 3f, 0f);
        // The bin stands 1.4 to the +x side of the level's point (2, 3) and, with yaw 270, faces
        // back toward -x.
        Assert.Equal("(3.40, 0.00, 3.00)", BinAt);
        Assert.Equal(270f, Bin.transform.eulerAngles.y, 1);
        Assert.Equal("KUKA", Label.text);
    }

    [Fact]
    public void Move_HostPutsTheBinWhereItLooks_AndTheNextLevelKeepsTheOffset_ClientIsRefused()
    {
        Start(Role.Host);
        Look(new Vector3(3f, 0f, 2f));
        Press("insert");
        Assert.Equal("(3.00, 0.00, 2.00)", BinAt);
        Assert.Equal(236.3f, Bin.transform.eulerAngles.y, 1);
        Assert.Contains("HUD: A kuka új helye elmentve.", Output);
        Assert.Contains("UseCustomPosition = true", File.ReadAllText(ConfigPath));
        Assert.Equal((byte)171, LastSent.code);
        Assert.Equal(3f, (float)LastSent.data[1], 2);

        NewLevel(5f, 5f, 90f);
        // The offset (3, 0, 2) from the first station, which sat at the origin as the default
        // (1.40, 0, 0) shows, turned 90° becomes (2, 0, -3); added to (5, 5) that gives (7, 2),
        // and the yaw becomes 236.3 + 90 = 326.3.
        Assert.Equal("(7.00, 0.00, 2.00)", BinAt);
        Assert.Equal(326.3f, Bin.transform.eulerAngles.y, 1);

        Start(Role.Client);
        Press("insert");
        Assert.Contains("HUD: A kukát csak a host teheti át.", Output);
        // A refused press leaves the client's bin at the default place.
        Assert.Equal("(1.40, 0.00, 0.00)", BinAt);
    }

    [Fact]
    public void Empty_SecondPressThrowsAwayTheItemsInside()
    {
        Start(Role.Single);
        Game.Item("Grenade", InBin);
        Game.Valuable("Vase", InBin);
        Press("delete");
        // The first press only asks, counting both the item and the valuable.
        Assert.Contains("HUD: Biztosan kidobod? 2 tárgy - nyomd meg újra: DEL", Output);

        Press("delete");
        Assert.Contains("Destroyed: Item Grenade", Output);
        Assert.Contains("Broken: Valuable Vase", Output);
        Assert.Empty(Object.FindObjectsByType<PhysGrabObject>(FindObjectsSortMode.None));
        Assert.Empty(StatsManager.instance.items);
        Assert.Contains("HUD: Kidobva: 2 tárgy.", Output);
    }

    [Fact]
    public void Label_ShowsCountConfirmListAndThrownNames_AndHidesBeyondTenMetres()
    {
        Start(Role.Single);
        for (int i = 1; i <= 8; i++) Game.Item("I" + i, InBin);
        Frames.Run(0.4f);
        Assert.Equal("KUKA\n8 tárgy\nÜrítés: DEL", Label.text);
        Press("delete");
        // Six names fit on the label; the other two are counted as "+2 további".
        Assert.Equal("Biztosan kidobod?\nI1\nI2\nI3\nI4\nI5\nI6\n+2 további\nIgen: DEL újra", Label.text);
        Press("delete");
        Assert.Equal("Kidobva:\nI1\nI2\nI3\nI4\nI5\nI6\nI7\nI8", Label.text);

        Look(InBin, fromZ: -10f);
        Frames.Run(0.1f);
        Assert.False(Label.GetComponent<MeshRenderer>().enabled);
    }

    [Fact]
    public void ClientEmpty_SendsTheViewIdsToTheHost_WhichThrowsThemAwayAndAnswers()
    {
        Start(Role.Client);
        int id = Game.Item("Grenade", InBin).GetComponent<PhotonView>().ViewID;
        Press("delete");
        Press("delete");
        Assert.Equal((byte)173, LastSent.code);
        Assert.Equal(ReceiverGroup.MasterClient, LastSent.options.Receivers);
        Assert.Equal(new[] { id }, LastSent.data[1]);
        Assert.Single(Object.FindObjectsByType<PhysGrabObject>(FindObjectsSortMode.None));
        PhotonNetwork.Deliver(174, 1, "RTB1", 1, "Grenade", 2, "");
        Frames.Run(0.1f);
        Assert.Contains("HUD: Kidobva: 1 tárgy.", Output);

        Start(Role.Host);
        id = Game.Item("Grenade", InBin).GetComponent<PhotonView>().ViewID;
        PhotonNetwork.Deliver(173, 2, "RTB1", new[] { id });
        Frames.Run(0.1f);
        Assert.Empty(Object.FindObjectsByType<PhysGrabObject>(FindObjectsSortMode.None));
        // The host's answer goes to every other player, with the same values the client was given
        // above.
        Assert.Equal(new object[] { "RTB1", 1, "Grenade", 2, "" }, LastSent.data);
        Assert.Equal(ReceiverGroup.Others, LastSent.options.Receivers);
    }

    [Fact]
    public void PositionSync_ClientAsks_HostAnswersItAlone_ClientMoves_HostIgnoresPositions()
    {
        Start(Role.Client);
        Assert.Equal((byte)172, LastSent.code);
        Assert.Equal(ReceiverGroup.MasterClient, LastSent.options.Receivers);
        PhotonNetwork.Deliver(171, 1, "RTB1", 2.5f, 0f, 3f, 90f);
        Assert.Equal("(2.50, 0.00, 3.00)", BinAt);
        Assert.Equal(90f, Bin.transform.eulerAngles.y, 1);

        Start(Role.Host);
        PhotonNetwork.Deliver(172, 2, "RTB1");
        Assert.Equal((byte)171, LastSent.code);
        // The answer goes only to the asking actor 2, and 1.4 is the default x.
        Assert.Equal(new[] { 2 }, LastSent.options.TargetActors);
        Assert.Equal(1.4f, (float)LastSent.data[1], 2);
        PhotonNetwork.Deliver(171, 2, "RTB1", 2.5f, 0f, 3f, 90f);
        // A position sent by a player who is not the host is ignored, so the bin stays at the
        // default.
        Assert.Equal("(1.40, 0.00, 0.00)", BinAt);
    }

    [Fact]
    public void Off_RemovesTheBin_AndNoneSpawns()
    {
        Start(Role.Single);
        Assert.NotNull(Bin);
        plugin.Config.Set("TrashBinEnabled", "false");
        Frames.Run(0.1f);
        // Turning the setting off removes the bin within one frame.
        Assert.Null(Bin);
        NewLevel(0f, 0f, 0f);
        Assert.Null(Bin);
    }
}
