/*
 * Checks the private filtering, folder and attachment rules of CompressViewModel. Each view model
 * is built with TestSupport.Compress, whose option dictionary is matched to constructor parameter
 * names, and private methods are invoked by name through Call. Stores are written to temporary
 * folders with WriteStore and reopened through PersonalStorage, so the tests see what actually
 * reached disk. Each test builds its own view model and folder; only the attachment-saving test
 * reuses one instance, and its later assertions depend on files left by its earlier calls.
 */
using System.IO.Compression;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using PSTCompress.ViewModels;
using Xunit;
using static PSTCompress.Tests.TestSupport;
using DateRange = PSTCompress.ViewModels.SummaryViewModel.DateRangeModel;

namespace PSTCompress.Tests;

public class CompressViewModelTests
{
    [Fact]
    public void TicksOfTheFolderPagePickEachStoresFoldersAndTheItemTotal()
    {
        var folder = NewFolder();
        string a = WriteStore(folder, "a.pst", ("Inbox", Mails(40)), ("Inbox\\Sub", Mails(10)), ("Sent", Mails(5)));
        string b = WriteStore(folder, "b.pst", ("Inbox", Mails(7)));
        // With an empty selection dictionary every folder starts ticked, so the only changes are
        // the two made below; Nodes[0] is the root for a.pst.
        var page = new ViewPageViewModel(new() { PstFileOf(a), PstFileOf(b) }, new Dictionary<string, bool>());
        var inbox = page.Nodes[0].Children.Single(n => n.Name == "Inbox");
        // Unticking Inbox also unticks its child, so Sub has to be ticked again on the next line.
        inbox.IsSelected = false;
        inbox.Children.Single().IsSelected = true;

        // selectedFiles keeps its empty default, yet the results below still cover both stores.
        var compress = Compress(new() { ["nodes"] = page.Nodes });

        // 22 is 10 in Inbox\Sub plus 5 in Sent from a.pst plus 7 in b.pst's Inbox; the 40 in
        // a.pst's unticked Inbox are not counted.
        Assert.Equal(22, Call<int>(compress, "GetTotalSelectedItems"));
        // Paths are the store path joined to the folder path with backslashes; the unticked Inbox
        // is left out while its ticked child stays.
        Assert.Equal(new[] { a + "\\Inbox\\Sub", a + "\\Sent" }, Call<List<string>>(compress, "GetSelectedFolderPathsForPst", a));
        Assert.Equal(new[] { b + "\\Inbox" }, Call<List<string>>(compress, "GetSelectedFolderPathsForPst", b));
    }

    [Fact]
    public void OutputFoldersAreFoundOrMadeByPathAndGetAContainerClass()
    {
        var folder = NewFolder();
        string source = WriteStore(folder, "in.pst", ("Inbox\\Sub", Mails(1)));
        string output = Path.Combine(folder, "out.pst");
        var compress = Compress();

        using (var input = PersonalStorage.FromFile(source))
        using (var store = PersonalStorage.Create(output, FileFormatVersion.Unicode))
        {
            // A path whose last part does not exist gives null, not the nearest parent.
            Assert.Null(Call<FolderInfo>(compress, "GetFolderByPath", input.RootFolder, "Inbox\\Missing"));
            var inputSub = Call<FolderInfo>(compress, "GetFolderByPath", input.RootFolder, "Inbox\\Sub");
            var first = Call<FolderInfo>(compress, "GetOrCreateOutputFolder", store.RootFolder, "Inbox\\Sub");
            // A second request for the same path returns the folder made by the first, so one path
            // never becomes two folders.
            Assert.Same(first, Call<FolderInfo>(compress, "GetOrCreateOutputFolder", store.RootFolder, "Inbox\\Sub"));
            // The output folder takes its container class from the matching input folder.
            Call(compress, "ApplyFolderContainerClass", inputSub, first);
            var calendar = store.RootFolder.AddSubFolder("Calendar notes");
            // Source and target are the same new folder here, and the reread below expects it to
            // end as IPF.Appointment.
            Call(compress, "ApplyFolderContainerClass", calendar, calendar);
            first.AddMessage(input.ExtractMessage(inputSub.EnumerateMessages().Single()));
        }

        // Rereading only after both stores are disposed checks what was written to the file, not
        // objects still in memory.
        using var reread = PersonalStorage.FromFile(output);
        var sub = reread.RootFolder.GetSubFolder("Inbox").GetSubFolder("Sub");
        Assert.Equal("IPF.Note", sub.ContainerClass);
        Assert.Equal("Mail 1", reread.ExtractMessage(sub.EnumerateMessages().Single()).Subject);
        Assert.Equal("IPF.Appointment", reread.RootFolder.GetSubFolder("Calendar notes").ContainerClass);
    }

    [Fact]
    public void DateRangesCoverWholeDaysAndEachTypeItsOwnDate()
    {
        // The first range starts mid-afternoon and the second starts and ends on one date; the
        // asserts below show both count as whole days.
        var compress = Compress(new()
        {
            ["dateRanges"] = new List<DateRange>
            {
                new() { StartDate = new DateTime(2024, 1, 1, 15, 0, 0), EndDate = new DateTime(2024, 1, 3) },
                new() { StartDate = new DateTime(2024, 6, 1), EndDate = new DateTime(2024, 6, 1) },
            }
        });
        bool In(MapiMessage m) => Call<bool>(compress, "IsWithinSelectedDateRange", m);

        // Midnight on 1 January is inside although the range starts at 15:00, so the start is
        // taken back to the start of its day.
        Assert.True(In(new MapiMessage { DeliveryTime = new DateTime(2024, 1, 1, 0, 0, 0) }));
        // The end date counts through its last second, 23:59:59.
        Assert.True(In(new MapiMessage { DeliveryTime = new DateTime(2024, 1, 3, 23, 59, 59) }));
        Assert.False(In(new MapiMessage { DeliveryTime = new DateTime(2024, 1, 4) }));
        // A range whose start and end are the same date still covers that full day.
        Assert.True(In(new MapiMessage { DeliveryTime = new DateTime(2024, 6, 1, 12, 0, 0) }));
        // Mail without a delivery time falls back to its submit time; with neither it is out.
        Assert.True(In(new MapiMessage { ClientSubmitTime = new DateTime(2024, 1, 2) }));
        Assert.False(In(new MapiMessage()));

        var calendar = new MapiMessage { SupportedType = MapiItemType.Calendar, DeliveryTime = new DateTime(2030, 1, 1) };
        calendar.Properties[MapiPropertyTag.PR_CREATION_TIME] = new MapiProperty(new DateTime(2024, 1, 2));
        // A calendar item is judged by its creation time, 2 January, not by its 2030 delivery
        // time.
        Assert.True(In(calendar));
        // A task without a creation time falls back to its delivery time.
        Assert.False(In(new MapiMessage { SupportedType = MapiItemType.Task, DeliveryTime = new DateTime(2030, 1, 1) }));
    }

    [Fact]
    public void DuplicateKeysUseOnlyChosenFieldsPerItemType()
    {
        // Mail lists 'subject' in lower case, yet the key below still has its subject, so field
        // names are matched without regard to case.
        var compress = Compress(new()
        {
            ["selectedDuplicateFields"] = new Dictionary<string, List<string>>
            {
                ["Mail"] = new() { "subject", "Sent Date" },
                ["Contact"] = new() { "Full Name", "Birthday" },
                ["Task"] = new() { "Subject", "Status" },
                ["Notes"] = new() { "Size" },
            }
        });
        string Key(MapiMessage m) => Call<string>(compress, "GetDuplicateKey", m);
        bool Applies(MapiMessage m) => Call<bool>(compress, "IsDuplicateFilterApplicableForItem", m);

        var sent = new DateTime(2024, 5, 6, 7, 8, 9);
        // 'Hello \n  World' becomes 'hello world' by lowering case and folding runs of whitespace;
        // the date keeps whole seconds, dropping the 300 ms; the body is left out because Mail
        // Body is not chosen.
        Assert.Equal("mail|sub:hello world|date:2024-05-06 07:08:09",
            Key(new MapiMessage { Subject = "Hello \n  World", DeliveryTime = sent.AddMilliseconds(300), Body = "ignored" }));
        // When no chosen field has a value, the key is empty rather than just the type prefix.
        Assert.Equal("", Key(new MapiMessage { Body = "no chosen field has a value" }));

        var contact = new MapiMessage { SupportedType = MapiItemType.Contact };
        contact.Properties[MapiPropertyTag.PR_DISPLAY_NAME] = new MapiProperty("Ann  Lee");
        // Full Name is read from the display name, with its double space folded; the absent
        // birthday adds no part.
        Assert.Equal("contact|name:ann lee", Key(contact));

        var task = new MapiMessage { SupportedType = MapiItemType.Task, Subject = "Hello World" };
        task.Properties[MapiPropertyTag.PR_TASK_STATUS] = new MapiProperty("Complete");
        // The task status is lowered like the subject.
        Assert.Equal("task|sub:hello world|status:complete", Key(task));

        // Size is written even when it is 0, so an empty note still gets a key; the Notes entry
        // gives the prefix note.
        Assert.Equal("note|size:0", Key(new MapiMessage { SupportedType = MapiItemType.Note }));
        Assert.True(Applies(new MapiMessage { SupportedType = MapiItemType.Note }));
        // The filter applies to a type only when it has an entry in the chosen fields, and Journal
        // has none.
        Assert.False(Applies(new MapiMessage { SupportedType = MapiItemType.Journal }));
    }

    /// <summary>
    /// Three attachments: 1 KB with an upper-case extension, 3 MB, and 10 bytes with no file name;
    /// the counts in the next tests are traced against these.
    /// </summary>
    static MapiMessage WithAttachments()
    {
        var message = new MapiMessage { Subject = "Report Q1/Q2" };
        message.Attachments.Add("small.PDF", new byte[1024]);
        message.Attachments.Add("big.docx", new byte[3 * 1024 * 1024]);
        message.Attachments.Add(new MapiAttachment { BinaryData = new byte[10] });
        return message;
    }

    [Fact]
    public void SizeAndTypeFiltersChooseWhichAttachmentsAreTreated()
    {
        int Count(Dictionary<string, object> options) => Call<int>(Compress(options), "GetMatchedAttachmentCount", WithAttachments());

        // With no filter ticked every attachment matches.
        Assert.Equal(3, Count(new()));
        // fileSizeUnit defaults to MB, so up to 1 keeps the 1 KB and 10-byte attachments and
        // leaves out the 3 MB one.
        Assert.Equal(2, Count(new() { ["isFileSizeChecked"] = true, ["isUpToChecked"] = true, ["fileSizeValue"] = 1.0 }));
        Assert.Equal(1, Count(new() { ["isFileSizeChecked"] = true, ["isMoreThanChecked"] = true, ["fileSizeValue"] = 1.0 }));
        // The unit 'gb' in lower case makes the limit 1 GB, which none exceeds.
        Assert.Equal(0, Count(new() { ["isFileSizeChecked"] = true, ["isMoreThanChecked"] = true, ["fileSizeValue"] = 1.0, ["fileSizeUnit"] = "gb" }));
        // Types may have a leading dot, be split by ';' and spaces and differ in case: '.pdf;
        // DOCX' matches small.PDF and big.docx.
        Assert.Equal(2, Count(new() { ["isFileTypeChecked"] = true, ["isIncludeFileTypeChecked"] = true, ["fileTypes"] = ".pdf; DOCX" }));
        // Excluding pdf and docx, split by a comma, leaves only the unnamed attachment.
        Assert.Equal(1, Count(new() { ["isFileTypeChecked"] = true, ["isExcludeFileTypeChecked"] = true, ["fileTypes"] = "pdf,docx" }));
        // Both filters must hold: only small.PDF is a pdf or docx of at most 1 MB.
        Assert.Equal(1, Count(new()
        {
            ["isFileTypeChecked"] = true, ["isIncludeFileTypeChecked"] = true, ["fileTypes"] = "pdf docx",
            ["isFileSizeChecked"] = true, ["isUpToChecked"] = true, ["fileSizeValue"] = 1.0,
        }));
    }

    [Fact]
    public void RemovingTakesAllAttachmentsOrOnlyTheMatchedOnes()
    {
        var all = WithAttachments();
        // With no filter every attachment counts as matched, so all are removed.
        Call(Compress(), "RemoveOnlyMatchedAttachments", all);
        Assert.Empty(all.Attachments);

        var some = WithAttachments();
        Call(Compress(new() { ["isFileTypeChecked"] = true, ["isIncludeFileTypeChecked"] = true, ["fileTypes"] = "pdf" }), "RemoveOnlyMatchedAttachments", some);
        // Only small.PDF matches pdf, so the docx and the unnamed attachment remain in their
        // order.
        Assert.Equal(new[] { "big.docx", null }, some.Attachments.Select(x => x.LongFileName));
    }

    [Fact]
    public void SavingWritesMatchedAttachmentsAsFilesOrZipsUnderTheSubject()
    {
        var compress = Compress(new() { ["isFileTypeChecked"] = true, ["isExcludeFileTypeChecked"] = true, ["fileTypes"] = "docx" });
        // Files go under the store name without extension plus _Attachments, then a folder for the
        // subject with '/' turned into '_'.
        string subjectFolder = Path.Combine(compress.DestinationPath, "box_Attachments", "Report Q1_Q2");

        Call(compress, "SaveAttachments", WithAttachments(), "box.pst", false);
        // The unnamed attachment is saved as Attachment_3, from its 1-based position, and the
        // excluded big.docx is not written.
        Assert.Equal(new[] { "Attachment_3", "small.PDF" }, Directory.GetFiles(subjectFolder).Select(Path.GetFileName).Order());
        Assert.Equal(1024, new FileInfo(Path.Combine(subjectFolder, "small.PDF")).Length);

        var other = new MapiMessage { Subject = "Report Q1/Q2" };
        other.Attachments.Add("small.PDF", new byte[7]);
        Call(compress, "SaveAttachments", other, "box.pst", false);
        // A second small.PDF under the same subject is written beside the first instead of over
        // it, so both the 7 and 1024 byte copies exist.
        Assert.Equal(new long[] { 7, 1024 }, Directory.GetFiles(subjectFolder, "small*.PDF").Select(f => new FileInfo(f).Length).Order());

        // With the zip flag, small.PDF is written as small.zip holding one entry under its own
        // name and full length.
        Call(compress, "SaveAttachments", WithAttachments(), "box.pst", true);
        using var zip = ZipFile.OpenRead(Path.Combine(subjectFolder, "small.zip"));
        Assert.Equal("small.PDF", zip.Entries.Single().FullName);
        Assert.Equal(1024, zip.Entries.Single().Length);
    }

    [Fact]
    public void CompressingInsideReplacesMatchedAttachmentsWithZipsThatSurviveTheStore()
    {
        var folder = NewFolder();
        var message = WithAttachments();
        message.Attachments.Add("empty.txt", Array.Empty<byte>());
        // Up to 1 MB matches small.PDF and the 10-byte attachment, while the 0-byte empty.txt is
        // left as it is.
        Call(Compress(new() { ["isFileSizeChecked"] = true, ["isUpToChecked"] = true, ["fileSizeValue"] = 1.0 }), "CompressAttachmentsInsideMessage", message);

        // Unmatched attachments keep their places and the zips follow them, Attachment_3.zip
        // before small.zip.
        Assert.Equal(new[] { "big.docx", "empty.txt", "Attachment_3.zip", "small.zip" }, message.Attachments.Select(x => x.LongFileName));
        string path = WriteStore(folder, "out.pst", ("Inbox", new[] { message }));
        using var store = PersonalStorage.FromFile(path);
        var reread = store.ExtractMessage(store.RootFolder.GetSubFolder("Inbox").EnumerateMessages().Single());
        // Index 3 is small.zip, the fourth in the order checked above.
        using var zip = new ZipArchive(new MemoryStream(reread.Attachments[3].BinaryData));
        Assert.Equal("small.PDF", zip.Entries.Single().FullName);
    }

    [Fact]
    public void ReplyTrimmingCutsAtTheFirstListedMarkerPastTheStart()
    {
        var compress = Compress();
        string Trim(string body)
        {
            var message = new MapiMessage { Body = body };
            Call(compress, "RemoveReplyText", message);
            return message.Body;
        }

        // A From: line after the first line is cut away together with the line break before it.
        Assert.Equal("Thanks", Trim("Thanks\nFrom: x"));
        // Sent: alone does not cut; the cut comes at the Original Message divider.
        Assert.Equal("Hi\nSent: today", Trim("Hi\nSent: today\n-----Original Message-----\nold"));
        // A From: at the very start of the body is not taken as a marker.
        Assert.Equal("From: me\nhello", Trim("From: me\nhello"));
        // A line starting with On that is not a reply header is kept.
        Assert.Equal("Ask Jon to call\nOn Monday we start.", Trim("Ask Jon to call\nOn Monday we start."));
        // An On ... wrote: header ends the reply, and the CRLF before it is removed with it.
        Assert.Equal("Yes", Trim("Yes\r\nOn Mon, 6 May 2024, Ann wrote:\r\n> Ready?"));
    }

    [Fact]
    public void OnlyChosenDeletedAndJunkFoldersAreEmptied()
    {
        bool Empties(bool deleted, bool junk, string path) =>
            Call<bool>(Compress(new() { ["emptyDeletedItemsFolder"] = deleted, ["emptyJunkItemsFolder"] = junk }), "ShouldEmptyFolder", path);

        // A leading space is ignored, and a folder below Deleted Items is emptied too.
        Assert.True(Empties(true, false, " Deleted Items\\Old"));
        // A folder whose name only starts with Deleted Items is not emptied.
        Assert.False(Empties(true, false, "Deleted Items Archive"));
        Assert.False(Empties(true, false, "Junk Email"));
        // Junk matches in any case when its option is on.
        Assert.True(Empties(false, true, "junk"));
        // With both options off even Deleted Items is kept.
        Assert.False(Empties(false, false, "Deleted Items"));
    }
}
