/*
 * Checks how ViewPageViewModel turns each selected store into a tree of folder nodes, and how
 * ticks move down the tree and persist through the selection dictionary passed in.
 */
using PSTCompress.ViewModels;
using Xunit;
using static PSTCompress.Tests.TestSupport;

namespace PSTCompress.Tests;

public class ViewPageViewModelTests
{
    [Fact]
    public void BuildsOneRootPerFileWithFolderPathsAndCounts()
    {
        var folder = NewFolder();
        string a = WriteStore(folder, "a.pst", ("Inbox", Mails(3)), ("Inbox\\Sub", Mails(2)), ("Sent Items", Mails(1)));
        string b = WriteStore(folder, "b.pst", ("Inbox", Mails(4)));

        var page = new ViewPageViewModel(new() { PstFileOf(a), PstFileOf(b) }, new Dictionary<string, bool>());

        Assert.Equal(new[] { "a.pst", "b.pst" }, page.Nodes.Select(n => n.Name));
        var root = page.Nodes[0];
        // The file root has no FolderPath, while folders carry the store path joined to their own
        // path.
        Assert.Null(root.FolderPath);
        var inbox = root.Children.Single(n => n.Name == "Inbox");
        Assert.Equal(a + "\\Inbox", inbox.FolderPath);
        // ItemCount is the folder's own messages, 3, without Sub's 2.
        Assert.Equal(3, inbox.ItemCount);
        Assert.Equal(a + "\\Inbox\\Sub", inbox.Children.Single().FolderPath);
        Assert.Equal(2, inbox.Children.Single().ItemCount);
        Assert.True(root.IsSelected && inbox.IsSelected);
    }

    [Fact]
    public void TicksReachChildrenAndSurviveGoingBackAndForth()
    {
        var folder = NewFolder();
        // Inbox holds no messages of its own and exists only as the parent of Sub.
        string a = WriteStore(folder, "a.pst", ("Inbox\\Sub", Mails(1)), ("Junk", Mails(1)));
        var selection = new Dictionary<string, bool>();

        var page = new ViewPageViewModel(new() { PstFileOf(a) }, selection);
        var inbox = page.Nodes[0].Children.Single(n => n.Name == "Inbox");
        inbox.IsSelected = false;
        Assert.False(inbox.Children.Single().IsSelected);
        inbox.Children.Single().IsSelected = true;

        // Passing the same dictionary to a new page restores the ticks made on the first.
        var again = new ViewPageViewModel(new() { PstFileOf(a) }, selection);
        var inboxAgain = again.Nodes[0].Children.Single(n => n.Name == "Inbox");
        // Ticking the child did not tick Inbox back, and the untouched Junk stays ticked by
        // default.
        Assert.False(inboxAgain.IsSelected);
        Assert.True(inboxAgain.Children.Single().IsSelected);
        Assert.True(again.Nodes[0].Children.Single(n => n.Name == "Junk").IsSelected);
    }
}
