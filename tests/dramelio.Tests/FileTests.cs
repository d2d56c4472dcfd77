using dramelio;
using Xunit;

public class FileTests
{
    static Entry Folder(Workspace data, string name) => data.Folders.Single(f => f.Name == name && f.Parent != null);

    [Fact]
    public void EntriesJoinPathsAndTakeTheirRootsDrive()
    {
        var data = new Workspace();
        var design = Folder(data, "品牌设计");
        var file = design.Add("封面.PNG", false, 1500);

        Assert.Equal("百度网盘 / 品牌设计 / 封面.PNG", file.Path);
        Assert.Same(data.Drives[0], file.Drive);
        Assert.Equal("PNG", file.Extension);
        Assert.Equal("图片", file.Kind);
        Assert.True(data.Drives[0].Root.Contains(file));
        Assert.False(file.Contains(design));
        Assert.Equal(design.Children.Sum(c => c.BytesMB), design.BytesMB);
    }

    [Fact]
    public void SizesUseDecimalUnits()
    {
        Assert.Equal("2.4 GB", Entry.FormatSize(2400));
        Assert.Equal("999 MB", Entry.FormatSize(999));
        Assert.Equal("8 KB", Entry.FormatSize(.008));
    }

    [Fact]
    public void NamesCompareWithoutCaseAndStemsKeepFolderNames()
    {
        var root = new Entry { Name = "r", IsFolder = true };
        var file = root.Add("Notes.txt", false);
        var folder = root.Add("v1.0", true);

        Assert.True(root.Has("NOTES.TXT"));
        Assert.False(root.Has("notes.txt", file));
        Assert.Equal("Notes", Entry.Stem(file));
        Assert.Equal("v1.0", Entry.Stem(folder));
        Assert.Equal("notes (2).txt", Workspace.AvailableName(root, "notes.txt", false));
        Assert.Equal("v1.0 (2)", Workspace.AvailableName(root, "v1.0", true));
        Assert.Equal("a (3).txt", Workspace.AvailableName(root, "a.txt", false, new[] { "A.txt", "a (2).TXT" }));
    }

    [Fact]
    public void CopiesAreDeepAndLeaveUserMarksBehind()
    {
        var data = new Workspace();
        var design = Folder(data, "品牌设计");
        design.Starred = true;
        var copy = design.CopyInto(data.Drives[1].Root);

        Assert.Equal(design.Descendants().Select(f => f.Name), copy.Descendants().Select(f => f.Name));
        Assert.DoesNotContain(copy.Descendants(), f => design.Contains(f));
        Assert.False(copy.Starred);
        Assert.Same(data.Drives[1], copy.Descendants().Last().Drive);
    }

    [Fact]
    public void TagsAreKeptOnceAndRenameTouchesTheTime()
    {
        var file = new Entry { Name = "a.txt", Modified = DateTime.Today.AddDays(-3) };
        file.Label("交付");
        file.Label("交付");
        file.Unlabel("素材");
        file.Rename("b.txt");

        Assert.Equal(new[] { "交付" }, file.Tags);
        Assert.Equal("b.txt", file.Name);
        Assert.True(file.Modified > DateTime.Today.AddDays(-1));
    }

    [Fact]
    public void RecycledFileReturnsToItsFolder()
    {
        var data = new Workspace();
        var design = Folder(data, "品牌设计");
        var logo = design.Children.Single(f => f.Name == "标志设计源稿.ai");
        data.Recycle(logo);
        Assert.False(design.Has(logo.Name));
        Assert.Equal("百度网盘 / 品牌设计", data.Trash[0].Path);

        design.Add("标志设计源稿.ai", false);
        Assert.Same(design, data.Restore(data.Trash[0]));
        Assert.Equal("标志设计源稿 (2).ai", logo.Name);
        Assert.Same(design, logo.Parent);
    }

    [Fact]
    public void RecycledFileGoesToTheRootWhenItsFolderIsGone()
    {
        var data = new Workspace();
        var item = data.Trash.Single();
        data.Recycle(item.OriginalParent);
        data.Recycle(data.Drives[0].Root);
        Assert.Equal(2, data.Trash.Count);

        Assert.Same(data.Studio.Root, data.Restore(item));
        Assert.Same(item.OriginalParent, Assert.Single(data.Trash).File);
    }

    [Fact]
    public void RecentFilesFollowTheLimitAndTheSwitch()
    {
        var data = new Workspace();
        Assert.Equal("海岸采集手册.pdf", data.Recent.First().Name);

        data.Preferences.RecentLimit = 2;
        data.TrimRecent();
        Assert.Equal(2, data.Files.Count(f => f.Opened.HasValue));

        var logo = data.Files.Single(f => f.Name == "品牌配色参考.png");
        data.RecordOpen(logo);
        Assert.Same(logo, data.Recent.First());
        Assert.Equal(2, data.Recent.Count());

        data.Preferences.RecentEnabled = false;
        data.RecordOpen(data.Files.First(f => !f.IsFolder && !f.Opened.HasValue));
        Assert.Empty(data.Recent);
        Assert.Equal(2, data.Files.Count(f => f.Opened.HasValue));
    }

    [Fact]
    public void SharesArePublishedRenewedAndRevoked()
    {
        var data = new Workspace();
        var files = data.Studio.Root.Children.Where(f => f.Name.EndsWith(".png") || f.Name.EndsWith(".wav")).ToList();
        var share = data.Publish(data.Studio, files, "ab12", "长期");

        Assert.Same(share, data.Shares[0]);
        Assert.Equal("潮汐观测海报.png 等 2 项", share.Name);
        Assert.Equal(files.Select(f => f.Name), share.Contents.Children.Select(f => f.Name));
        Assert.Null(share.Expires);
        Assert.Equal("有效", share.Status);

        share.Expires = DateTime.Now.AddMinutes(-1);
        Assert.Equal("已过期", share.Status);
        share.Expires = Workspace.Expiry("30 天");
        Assert.Equal("有效", share.Status);
        share.Revoked = true;
        share.Expires = DateTime.Now.AddMinutes(-1);
        Assert.Equal("已撤销", share.Status);
    }

    [Fact]
    public void ExpiryLabelsFallBackToSevenDays()
    {
        Assert.Null(Workspace.Expiry("长期"));
        Assert.Equal(DateTime.Today.AddDays(1), Workspace.Expiry("1 天")!.Value.Date);
        Assert.Equal(DateTime.Today.AddDays(30), Workspace.Expiry("30 天")!.Value.Date);
        Assert.Equal(DateTime.Today.AddDays(7), Workspace.Expiry("两周")!.Value.Date);
    }

    [Fact]
    public void EverySampleTheCodeAsksForIsEmbedded()
    {
        var names = typeof(Workspace).Assembly.GetManifestResourceNames();
        foreach (var sample in new[] { "tide.png", "guide-1.png", "page-1.png", "page-2.png", "page-3.png", "page-4.png", "guide.pdf", "shore.mp4", "tide.wav" })
            Assert.Contains("dramelio.Samples." + sample, names);
    }
}
