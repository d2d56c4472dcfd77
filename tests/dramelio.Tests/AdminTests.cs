using dramelio;
using Xunit;

public class AdminTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "dramelio-tests-" + Guid.NewGuid().ToString("N"));
    string File => Path.Combine(folder, "desktop.xml");

    public void Dispose()
    {
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }

    [Fact]
    public void PreferencesAreWrittenAndReadBack()
    {
        new DesktopPreferences { Theme = "浅色" }.Write(File);
        new DesktopPreferences { Theme = "深色", Compact = true, LaunchPage = "工作台", RememberFolder = true, LastFolder = "OneDrive / 项目文档", PageSize = 200 }.Write(File);
        var read = DesktopPreferences.Read(File);

        Assert.Equal(("深色", true, "工作台", true, "OneDrive / 项目文档", 200), (read.Theme, read.Compact, read.LaunchPage, read.RememberFolder, read.LastFolder, read.PageSize));
        Assert.Single(Directory.GetFiles(folder));
    }

    [Fact]
    public void PreferencesClampValuesAndDropUnknownChoices()
    {
        new DesktopPreferences { Theme = "紫色", LaunchPage = "关于", PageSize = 5000, RecentLimit = 0, SlideSeconds = -3 }.Write(File);
        var read = DesktopPreferences.Read(File);

        Assert.Equal(("跟随系统", "我的文件", 1000, 1, 1), (read.Theme, read.LaunchPage, read.PageSize, read.RecentLimit, read.SlideSeconds));
    }

    [Fact]
    public void PreferencesFallBackToDefaultsForBadOrMissingFiles()
    {
        Assert.Equal(100, DesktopPreferences.Read(File).PageSize);
        Directory.CreateDirectory(folder);
        System.IO.File.WriteAllText(File, "<DesktopPreferences><PageSize>");
        Assert.Equal("跟随系统", DesktopPreferences.Read(File).Theme);
    }

    [Fact]
    public void JournalEntriesReachTheirArchives()
    {
        var journal = new Journal();
        journal.Archives.Clear();
        journal.Add("a", Severity.Info, "备份");
        journal.Add("b", Severity.Debug, "备份");
        journal.BackupLevel = Severity.Error;
        journal.Add("c", Severity.Warn, "备份");

        var system = journal.Archives.Single(a => a.Stream == "系统");
        var backup = journal.Archives.Single(a => a.Stream == "备份");
        Assert.Equal(2, system.Lines.Count);
        Assert.Single(backup.Lines);
        Assert.StartsWith("backup-" + DateTime.Now.ToString("yyyy-MM-dd") + "-", backup.Name);
        Assert.EndsWith("[Info]  备份  a", backup.Lines[0]);
    }

    [Fact]
    public void JournalStartsNewArchivesOnDayChangeAndSize()
    {
        var journal = new Journal();
        var seeded = journal.Archives.Where(a => a.Stream == "系统").ToList();
        Assert.Equal(2, seeded.Count);
        Assert.Equal(DateTime.Today.AddDays(-1), seeded[0].LastWrite.Date);
        Assert.False(journal.Entries[0].Terminal);
        Assert.True(journal.Entries.Last().Terminal);

        journal.FileMB = 1;
        while (journal.Archives.Count(a => a.Stream == "系统") < 4) journal.Add(new string('x', 500));
        var full = journal.Archives.Where(a => a.Stream == "系统").Skip(1).First();
        Assert.InRange(full.Bytes, 999_000, 1_000_000);
        Assert.Equal(2000, journal.Entries.Count);
        Assert.Equal(journal.LastId, journal.Entries.Last().Id);
    }

    [Fact]
    public void RetentionKeepsTheNewestArchives()
    {
        var journal = new Journal();
        journal.Add("x", Severity.Warn, "备份");
        var newest = journal.Archives.Last(a => a.Stream == "系统");

        journal.SetRetention(false, 1);
        Assert.Same(newest, journal.Archives.Single(a => a.Stream == "系统"));
        Assert.Equal(2, journal.Archives.Count(a => a.Stream == "备份"));
        Assert.Equal(1, journal.FileCount);

        var exported = Path.Combine(folder, "x.log");
        Directory.CreateDirectory(folder);
        newest.Export(exported);
        Assert.Equal(newest.Lines, System.IO.File.ReadAllLines(exported));
    }

    [Fact]
    public void PasswordChangesAreChecked()
    {
        var account = new DemoAccount();
        Assert.True(account.CheckPassword("dramelio-Demo-01"));

        account.SetPassword("潮汐-2026");
        Assert.True(account.CheckPassword("潮汐-2026"));
        Assert.False(account.CheckPassword("dramelio-Demo-01"));
    }

    [Fact]
    public void PlansSetOrClearTheExpiry()
    {
        var account = new DemoAccount();
        account.Apply(DemoAccount.Plans[2]);
        Assert.Equal(DateTime.Today.AddDays(365).ToString("yyyy-MM-dd") + " 到期", account.ExpiryText);
        account.Apply(DemoAccount.Plans[0]);
        Assert.Equal("基础权益", account.ExpiryText);
        account.Apply(DemoAccount.Plans[3]);
        Assert.Equal("长期有效", account.ExpiryText);
        Assert.Equal(0, DemoAccount.Plans.Length % 2);
    }

    [Fact]
    public void MonitorSumsGrantedRatesOfRunningJobs()
    {
        var data = new Workspace();
        data.AllocateBandwidth();
        using var monitor = new MonitorSeries();
        for (var i = 0; i < 61; i++) monitor.Sample(data.Jobs);

        var values = monitor.Samples.Last().Values;
        Assert.Equal(60, monitor.Samples.Count);
        Assert.Equal(3.2, values[2]);
        Assert.Equal(4.8, values[3]);
        Assert.InRange(values[0], 0, 100);
    }
}
