/*
 * xUnit tests for install helpers, each run against a fresh temporary folder that the constructor
 * creates and Dispose deletes recursively. Make writes files beneath that folder and Names lists a
 * folder's file names in sorted order. The tests cover deleting a locked file, copying mods and
 * resource packs except the listed names, saving a folder path, checking version folders, and
 * picking unused file names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Basalty_WPF;
using Xunit;

public class InstallerTests : IDisposable
{
    /// <summary>
    /// The trailing backslash lets tests build paths by plain concatenation.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "\\";

    public InstallerTests() => Directory.CreateDirectory(dir);

    public void Dispose() => Directory.Delete(dir, true);

    private string Make(string path, string text = "")
    {
        // Parent folders are created first so nested paths such as pack/mods/x.jar can be written.
        Directory.CreateDirectory(Path.GetDirectoryName(dir + path));
        File.WriteAllText(dir + path, text);
        return dir + path;
    }

    [Fact]
    public void StartDeletesTheOldExe()
    {
        string old = Make("oldBasalty.exe");
        Git.TryDelete(old);
        // SpinUntil polls for up to 5000 ms, so the deletion is allowed to finish after TryDelete
        // returns.
        Assert.True(SpinWait.SpinUntil(() => !File.Exists(old), 5000));
        Make("oldBasalty.exe");
        // chattr +i makes the file immutable, so the first delete attempt fails; the assert below
        // expects the file to be gone once the flag is cleared.
        Process.Start("chattr", "+i " + old.Replace("\\", "/")).WaitForExit();
        Git.TryDelete(old);
        Thread.Sleep(1000);
        Process.Start("chattr", "-i " + old.Replace("\\", "/")).WaitForExit();
        Assert.True(SpinWait.SpinUntil(() => !File.Exists(old), 5000));
    }

    [Fact]
    public void InstallCopiesTheCheckedFilesAndLeavesTheOthersAlone()
    {
        string pack = dir + "pack\\", minecraft = dir + "minecraft\\";
        Make("pack/mods/fabric-api.jar", "new");
        Make("pack/mods/optional.jar");
        Make("pack/resourcepacks/textures.zip");
        Make("pack/resourcepacks/unchecked.zip");
        Make("minecraft/mods/own.jar", "own");

        // optional.jar is the excluded name here: it must not be copied, fabric-api.jar must
        // arrive with content "new", and own.jar must stay untouched.
        BasaltyVersion.AddMods(pack, minecraft, new List<string> { "optional.jar" });
        BasaltyVersion.AddResource(pack, minecraft, new List<string> { "unchecked.zip" });

        Assert.Equal(new[] { "fabric-api.jar", "own.jar" }, Names("minecraft/mods"));
        Assert.Equal("new", File.ReadAllText(dir + "minecraft/mods/fabric-api.jar"));
        Assert.Equal("own", File.ReadAllText(dir + "minecraft/mods/own.jar"));
        Assert.Equal(new[] { "textures.zip" }, Names("minecraft/resourcepacks"));
    }

    private string[] Names(string folder)
    {
        string[] names = Array.ConvertAll(Directory.GetFiles(dir + folder), f => Path.GetFileName(f));
        // Ordinal sorting keeps the comparison independent of directory enumeration order.
        Array.Sort(names, StringComparer.Ordinal);
        return names;
    }

    [Fact]
    public void MinecraftFolderIsSavedAndReadAtTheNextStart()
    {
        Assert.Equal("default\\", Check.ReadPathMinecraft(dir, "default\\"));
        Check.WritePathMinecraft(dir, "D:\\Games\\.minecraft");
        // A trailing backslash is expected on the value read back.
        Assert.Equal("D:\\Games\\.minecraft\\", Check.ReadPathMinecraft(dir, "default\\"));
    }

    [Fact]
    public void InstallAndFabricNeedTheVersionAndFabricFolders()
    {
        Assert.True(BasaltyVersion.HaventFabric(dir));
        Directory.CreateDirectory(dir + "versions/1.18");
        Assert.True(BasaltyVersion.HaventVersion(dir));
        Assert.True(BasaltyVersion.HaventFabric(dir));
        // Only this fabric-loader folder clears HaventFabric; the plain 1.18 folder satisfies
        // neither check.
        Directory.CreateDirectory(dir + "versions/fabric-loader-0.14.8-1.19");
        Assert.False(BasaltyVersion.HaventFabric(dir));
    }

    [Fact]
    public void UpdateDownloadsBesideEarlierDownloadsUnderTheNextFreeName()
    {
        Assert.Equal("lastBasalty.zip", BasaltyVersion.GetUnusedFileName("lastBasalty.zip", dir));
        Make("lastBasalty.zip");
        Make("lastBasalty(1).zip");
        // With the base name and (1) taken, the next free suffix is (2).
        Assert.Equal("lastBasalty(2).zip", BasaltyVersion.GetUnusedFileName("lastBasalty.zip", dir));
        Directory.CreateDirectory(dir + "folder");
        // The directory variant returns the full path, not just the name.
        Assert.Equal(dir + "folder(1)", BasaltyVersion.GetUnusedDirectoryName(dir + "folder"));
        Check.WriteVersion(dir, "2");
        Assert.Equal("2", Check.ReadVersion(dir, "1"));
    }
}
