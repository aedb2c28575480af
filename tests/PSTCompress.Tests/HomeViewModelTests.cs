/*
 * Tests HomeViewModel's private size formatting, the two-way link between select-all and each
 * file's tick, and the check that a path opens as a store.
 */
using System.Collections.ObjectModel;
using PSTCompress.Models;
using PSTCompress.ViewModels;
using Xunit;
using static PSTCompress.Tests.TestSupport;

namespace PSTCompress.Tests;

public class HomeViewModelTests
{
    [Fact]
    public void FileSizeTextStepsUpByPowersOf1024()
    {
        var home = new HomeViewModel();
        string Format(long bytes) => Call<string>(home, "FormatFileSize", bytes);

        Assert.Equal("1023 Bytes", Format(1023));
        // 1536 is 1.5 × 1024, so it shows in KB with one decimal, while a whole value such as 1 MB
        // shows none.
        Assert.Equal("1.5 KB", Format(1536));
        Assert.Equal("1 MB", Format(1048576));
        Assert.Equal("2.25 GB", Format((long)(2.25 * 1024 * 1024 * 1024)));
        // TB is the largest unit, so 1024^5 bytes stays as 1024 TB.
        Assert.Equal("1024 TB", Format(1024L * 1024 * 1024 * 1024 * 1024));
    }

    [Fact]
    public void SelectAllAndFileTicksFollowEachOther()
    {
        var home = new HomeViewModel();
        var files = new[] { new PstFile { Path = "a.pst" }, new PstFile { Path = "b.pst" } };
        home.PstFiles = new ObservableCollection<PstFile>(files);
        // Each file is subscribed by hand so that its tick changes reach IsAllSelected.
        foreach (var file in files)
            Call(home, "SubscribeFileSelection", file);

        home.IsAllSelected = true;
        Assert.All(files, f => Assert.True(f.IsSelected));

        // Unticking one file clears select-all without unticking the other file.
        files[0].IsSelected = false;
        Assert.False(home.IsAllSelected);
        Assert.True(files[1].IsSelected);

        files[0].IsSelected = true;
        // Ticking the last unticked file sets select-all again.
        Assert.True(home.IsAllSelected);
    }

    [Fact]
    public void OnlyAReadableStoreCountsAsValid()
    {
        var folder = NewFolder();
        string store = WriteStore(folder, "good.pst", ("Inbox", Mails(1)));
        string other = Path.Combine(folder, "bad.pst");
        System.IO.File.WriteAllText(other, "not a store");
        var home = new HomeViewModel();

        Assert.True(Call<bool>(home, "IsValidPstFile", store));
        // A text file with a .pst name and a missing file both fail.
        Assert.False(Call<bool>(home, "IsValidPstFile", other));
        Assert.False(Call<bool>(home, "IsValidPstFile", Path.Combine(folder, "missing.pst")));
    }
}
