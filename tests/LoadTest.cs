/*
 * Checks that starting the plugin writes all nine settings to its config file and keeps a value
 * the file already held.
 */
using System.IO;
using Xunit;

public class LoadTest : PluginTest
{
    [Fact]
    public void Load_BindsTheNineSettings_AndUsesAValueAlreadyInTheFile()
    {
        Directory.CreateDirectory("BepInEx/config");
        // Only EmptyKey is seeded, so end must survive while the other eight lines appear with
        // their defaults.
        File.WriteAllText(ConfigPath, "[Trash Bin]\nEmptyKey = end\n");
        Start(Role.Single, level: false);

        string cfg = File.ReadAllText(ConfigPath);
        foreach (string line in new[] { "TrashBinEnabled = true", "EmptyKey = end", "MoveKey = insert", "AllowValuables = true",
                     "UseCustomPosition = false", "CustomOffsetX = 0", "CustomOffsetY = 0", "CustomOffsetZ = 0", "CustomYaw = 0" })
            Assert.Contains(line, cfg);
        Assert.Contains("[Info:ReppoTrashBin] Trash bin ready. Empty key = end, move key = insert", Output);
    }
}
