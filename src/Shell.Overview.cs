/*
 * Builds the pages of the main window that show mount points, backup plans and the overview
 * dashboard, and loads sample images from embedded resources. Each page method reads the shared
 * `data` model and `PaneWidth`, builds its controls with the `Ui` helpers and returns them through
 * `Scrolling`. Buttons on these pages either change model state and then call `Refresh(true)` to
 * rebuild, or call `Navigate` to open another page. The overview is put together from smaller
 * builders (capacity card, queue summary, drive cards, recent table) whose layout changes at pane
 * widths of 740, 890 and 920. Sample images are read once and then served from the `previewImages`
 * cache.
 */
namespace dramelio;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Forms = System.Windows.Forms;

internal sealed partial class Shell : Window
{
    private FrameworkElement MountsPage()
    {
        var page = Ui.Stack(Ui.Heading("挂载管理", Ui.ActionButton("添加挂载点", AddMount, "plus")));
        // The summary puts the count of active mounts next to the total count, so two mounts with
        // one active read as 1 and 2.
        page.Children.Add(Ui.Gap(Ui.Text($"{data.Mounts.Count(m => m.Active)} 个已挂载  ·  {data.Mounts.Count} 个挂载点", 13, "Muted"), 0, 7, 0, 18));
        foreach (var mount in data.Mounts)
        {
            var grid = Ui.Grid("Auto,*,Auto,Auto");
            // The casts on the next line expect the box to hold the given stack as its child, with
            // the letter text at index 1 after the glyph, so that index 1 can be centred; changing
            // the order of the stack's items breaks the cast.
            var letterPanel = Ui.Box(Ui.Stack(Ui.Glyph("mount", 22, "Accent"), Ui.Text(mount.Letter, 13, "Accent", emphasis: true)), "BlueSoft", null, 5, 6);
            ((TextBlock)((StackPanel)letterPanel.Child).Children[1]).TextAlignment = TextAlignment.Center;
            letterPanel.Width = 49;
            Ui.Put(grid, letterPanel);
            var text = Ui.Stack(Ui.Text(mount.Name, 16, "Text", true), Ui.Gap(Ui.Text(mount.Source.Path, 12.5, "Muted"), 0, 4, 0, 0), Ui.Gap(Ui.Text($"{mount.Type}  ·  {(mount.ReadOnly ? "只读" : "读写")}  ·  {(mount.Auto ? "启动时自动挂载" : "手动挂载")}", 11.5, "Muted"), 0, 5, 0, 0));
            Ui.Put(grid, Ui.Gap(text, 14, 0, 10), 1);
            var badge = Ui.Badge(mount.Active ? "已挂载" : "已卸载", mount.Active ? "Good" : "Gold");
            badge.VerticalAlignment = VerticalAlignment.Center;
            Ui.Put(grid, Ui.Gap(badge, 0, 0, 14), 2);
            // Each loop pass captures its own `mount`, so a button toggles only its own entry. The
            // handler flips Active, logs the new state and rebuilds the page through
            // `Refresh(true)` before showing the notice, so the badge and button label pick up the
            // new state.
            var action = Ui.ActionButton(mount.Active ? "卸载" : "挂载", () => { mount.Active = !mount.Active; data.Log(mount.Name + (mount.Active ? " · 已挂载" : " · 已卸载"), Severity.Info, "挂载"); Refresh(true); Notify(mount.Active ? "演示挂载点已连接" : "演示挂载点已卸载"); }, null, "surface");
            action.MinWidth = 70;
            action.VerticalAlignment = VerticalAlignment.Center;
            Ui.Put(grid, action, 3);
            page.Children.Add(Ui.Gap(Ui.Box(grid, "Card", "Line", 16, 8), 0, 0, 0, 10));
        }
        return Scrolling(page);
    }
    private FrameworkElement BackupsPage()
    {
        var page = Ui.Stack(Ui.Heading("备份计划", Ui.ActionButton("新建计划", AddBackup, "plus")));
        page.Children.Add(Ui.Gap(Ui.Text($"{data.Plans.Count} 个计划", 13, "Muted"), 0, 7, 0, 17));
        foreach (var plan in data.Plans)
        {
            var box = Ui.Stack();
            // A plan is treated as busy only while its job is in progress or paused. Then the
            // button shows the tasks icon and label instead of the start label, though both call
            // `RunBackup`.
            var active = plan.ActiveJob != null && (plan.ActiveJob.State == "进行中" || plan.ActiveJob.State == "已暂停");
            box.Children.Add(Ui.Heading(plan.Name, Ui.ActionButton(active ? "查看任务" : "立即备份", () => RunBackup(plan), active ? "tasks" : "play", "surface"), 17));
            // There are three columns: source, a fixed 36-wide arrow, and target, with equal star
            // widths so both folder panels get the same space.
            var route = Ui.Grid("*,36,*");
            Ui.Put(route, FolderPanel("源目录", plan.Source));
            Ui.Put(route, Ui.Glyph("arrow", 20, "Muted"), 1);
            Ui.Put(route, FolderPanel("目标目录", plan.Target), 2);
            box.Children.Add(Ui.Gap(route, 0, 14, 0, 15));
            box.Children.Add(Ui.Rule());
            var meta = new WrapPanel();
            meta.Children.Add(Ui.Row(Ui.Glyph("calendar", 15, "Muted"), Ui.Gap(Ui.Text(plan.Schedule, 12, "Muted"), 6)));
            meta.Children.Add(Ui.Gap(Ui.Row(Ui.Glyph("clock", 15, "Muted"), Ui.Gap(Ui.Text("上次完成  " + plan.LastRun, 12, "Muted"), 6)), 20));
            box.Children.Add(Ui.Gap(meta, 0, 12));
            page.Children.Add(Ui.Gap(Ui.Box(box, "Card", "Line", 17, 8), 0, 0, 0, 11));
        }
        return Scrolling(page);
    }
    /// <summary>
    /// Builds a clickable folder card whose tooltip holds the full path. A click opens the file
    /// browser page at that folder.
    /// </summary>
    private FrameworkElement FolderPanel(string title, Entry dir)
    {
        var grid = Ui.Grid("Auto,*");
        Ui.Put(grid, Art.Account(dir.Drive.Hue, 35));
        var text = Ui.Stack(Ui.Text(title, 11.5, "Muted"), Ui.Gap(Ui.Text(dir.Path, 13, "Text", true), 0, 3));
        text.ToolTip = dir.Path;
        Ui.Put(grid, Ui.Gap(text, 10, 0), 1);
        return Ui.Hit("打开 " + dir.Path, Ui.Box(grid, "Soft", null, 11, 5), () => Navigate("文件浏览", dir, "", true));
    }
    FrameworkElement OverviewPage()
    {
        var page = Ui.Stack();
        page.Children.Add(Ui.Heading("工作台", Ui.ActionButton("连接网盘", ConnectDrive, "plus", "primary"), 28));
        // Below 740 the queue summary is stacked under the capacity card, in row 2 after a 12-high
        // spacer row. Otherwise the two sit side by side in a 1.40 to 1 ratio with a 14-wide gap
        // column.
        var top = Ui.Grid(PaneWidth < 740 ? "*" : "1.40*,14,1*", PaneWidth < 740 ? "Auto,12,Auto" : "Auto");
        Ui.Put(top, CapacityCard(), 0, 0); if (PaneWidth < 740) Ui.Put(top, QueueSummary(), 0, 2); else Ui.Put(top, QueueSummary(), 2, 0);
        page.Children.Add(Ui.Gap(top, 0, 17));
        page.Children.Add(Ui.Gap(Ui.Heading("我的网盘", Ui.ActionButton("管理账户", () => Navigate("网盘账户", null, "", true), "cloud", "link"), 18), 0, 17, 0, 7));
        // Only the first four drives get cards; the rest are reached through the accounts page.
        if (data.Drives.Count > 0) page.Children.Add(DriveCards(data.Drives.Take(4).ToArray()));
        page.Children.Add(Ui.Gap(Ui.Heading("最近文件", Ui.ActionButton("查看全部", () => Navigate("最近文件", null, "", true), "recent", "link"), 18), 0, 16, 0, 6));
        page.Children.Add(RecentTable());
        return Scrolling(page);
    }
    private Border CapacityCard()
    {
        var layer = Ui.Grid("*"); layer.ClipToBounds = true;
        // The percentage is 0 when there is no capacity, which avoids dividing by zero; used 1.5
        // with total 6 gives 25.
        var total = data.Drives.Sum(d => d.Total); var used = data.Drives.Sum(d => d.Used); var percent = total > 0 ? used * 100.0 / total : 0;
        // The smaller art (188) and bar (171) apply only between 740 and 889. Below 740 the card
        // takes the full width, so the large sizes return.
        var storage = Art.Storage(PaneWidth < 890 && PaneWidth >= 740 ? 188 : 246);
        storage.HorizontalAlignment = HorizontalAlignment.Right; storage.VerticalAlignment = VerticalAlignment.Center; storage.Margin = new Thickness(0, 0, 0, 0);
        Ui.Put(layer, storage);
        var text = Ui.Stack(); text.HorizontalAlignment = HorizontalAlignment.Left; text.VerticalAlignment = VerticalAlignment.Center; text.Margin = new Thickness(19, 0, 0, 0);
        text.Children.Add(Ui.Row(Ui.Glyph("storage", 17, "HeroInk"), Ui.Gap(Ui.Text("存储空间", 15, "HeroInk", true), 7)));
        var amount = Ui.Text(used.ToString("0.00"), 41, "HeroInk", true); var unit = Ui.Text("TB", 18, "HeroInk"); unit.VerticalAlignment = VerticalAlignment.Bottom; unit.Margin = new Thickness(5, 0, 0, 7);
        var amountRow = Ui.Row(amount, unit); text.Children.Add(Ui.Gap(amountRow, 0, 4)); text.Children.Add(Ui.Text($"已使用  /  共 {total:0.00} TB", 12, "HeroSub"));
        // The default column is cleared so each drive with space in use gets its own star column
        // in proportion to Used. For drives using 2 and 1 out of a total of 4, the columns are 2*,
        // 1* and a free column of 1*, which gives 50%, 25% and 25% of the bar.
        var bar = Ui.Grid("*"); bar.Height = 6; bar.Width = PaneWidth < 890 && PaneWidth >= 740 ? 171 : 207; bar.ColumnDefinitions.Clear();
        foreach (var drive in data.Drives.Where(x => x.Used > 0))
        {
            var index = bar.ColumnDefinitions.Count;
            bar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(drive.Used, GridUnitType.Star) });
            var segment = Ui.Box(null, drive.Hue, null, 0, 3); segment.Margin = new Thickness(0, 0, 1, 0); Ui.Put(bar, segment, index);
        }
        // The free space column is at least .01 star, so it stays valid even when used meets or
        // exceeds total.
        bar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Math.Max(.01, total - used), GridUnitType.Star) }); Ui.Put(bar, Ui.Box(null, Ui.Dark ? "#4A5F79" : "#C6D9ED", null, 0, 3), bar.ColumnDefinitions.Count - 1);
        var syncRow = Ui.Row(bar, Ui.Gap(Ui.Text(percent.ToString("0.#") + "%", 11.5, "HeroInk", true), 8)); text.Children.Add(Ui.Gap(syncRow, 0, 10));
        Ui.Put(layer, text);
        // The gradient replaces the plain background and runs from HeroA to HeroB at a 10 degree
        // angle. Both brushes must be solid colour brushes for the casts to work.
        var box = Ui.Box(layer, "HeroA", "HeroLine", 0, 8); box.Height = 174; box.Background = new LinearGradientBrush(((SolidColorBrush)Ui.BrushOf("HeroA")).Color, ((SolidColorBrush)Ui.BrushOf("HeroB")).Color, 10);
        return box;
    }
    private Border QueueSummary()
    {
        var panel = Ui.Stack();
        var header = Ui.Heading("传输队列", Ui.IconButton("打开传输队列", "right", () => Navigate("传输队列", null, "", true), "Muted"), 15.5);
        panel.Children.Add(header);
        // At most two in-progress jobs fit in the fixed 174-high card; paused or finished jobs are
        // not listed here.
        var active = data.Jobs.Where(x => x.State == "进行中").Take(2).ToList();
        if (active.Count == 0) panel.Children.Add(Ui.Gap(Ui.Text("当前没有进行中的传输", 13, "Muted"), 0, 24));
        foreach (var job in active)
        {
            var grid = Ui.Grid("27,*,Auto", "Auto,Auto");
            var icon = Ui.Glyph(job.Kind == "下载" ? "download" : job.Kind == "上传" ? "upload" : "copy", 16, "Accent"); Ui.Put(grid, icon);
            Ui.Put(grid, Ui.Text(job.Name, 13, "Text", true), 1);
            // The labels start with the current values and are bound to the transfer, so percent,
            // progress and speed update live without rebuilding the page.
            var pct = Ui.Text(job.PercentLabel, 12, "Accent", true); Ui.Bind(pct, TextBlock.TextProperty, job, nameof(Transfer.PercentLabel)); Ui.Put(grid, pct, 2);
            var lower = Ui.Grid("Auto,*,Auto");
            Ui.Put(lower, Ui.Text(job.Kind, 11.5, "Muted"));
            var progress = Ui.Progress("Blue"); Ui.Bind(progress, RangeBase.ValueProperty, job, nameof(Transfer.Percent)); NameBar(progress, job.Name); Ui.Put(lower, Ui.Gap(progress, 8, 0, 8), 1);
            var speed = Ui.Text(job.SpeedLabel, 11.5, "Muted"); Ui.Bind(speed, TextBlock.TextProperty, job, nameof(Transfer.SpeedLabel)); Ui.Put(lower, speed, 2);
            // The lower row spans columns 1 and 2 of row 1, which leaves the icon column empty
            // beneath the icon.
            Grid.SetColumnSpan(lower, 2); Ui.Put(grid, Ui.Gap(lower, 0, 5), 1, 1);
            panel.Children.Add(Ui.Gap(grid, 0, 9, 0, 4));
        }
        var surface = Ui.Box(panel, "Card", "Line", 0, 8); surface.Padding = new Thickness(16, 9, 13, 10); surface.Height = 174; return surface;
    }
    private static void NameBar(ProgressBar bar, string name)
    {
        // The bar is labelled with the job name followed by a fixed suffix.
        Ui.Name(bar, name + " 的进度");
    }
    private FrameworkElement DriveCards(Drive[] drives)
    {
        var grid = Ui.Grid("*"); grid.RowDefinitions.Clear(); grid.ColumnDefinitions.Clear();
        // Two cards per row below 920, otherwise four. With two per row, card 5 goes to column 1,
        // row 2; a new row is added at every index divisible by perRow. Inner sides get 5, so
        // neighbours sit 10 apart, and every row after the first gets a top margin of 10.
        var perRow = PaneWidth < 920 ? 2 : 4;
        for (var i = 0; i < perRow; i++) grid.ColumnDefinitions.Add(new ColumnDefinition());
        for (var i = 0; i < drives.Length; i++)
        {
            if (i % perRow == 0) grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            var card = AccountCard(drives[i]);
            card.Margin = new Thickness(i % perRow == 0 ? 0 : 5, i >= perRow ? 10 : 0, i % perRow == perRow - 1 ? 0 : 5, 0);
            Ui.Put(grid, card, i % perRow, i / perRow);
        }
        return grid;
    }
    private FrameworkElement AccountCard(Drive drive)
    {
        var box = Ui.Stack();
        var head = Ui.Grid("Auto,*,Auto"); Ui.Put(head, Art.Account(drive.Hue, 36));
        var text = Ui.Stack(Ui.Text(drive.Name, 15, "Text", true), Ui.Gap(Ui.Text(drive.Role, 11.5, "Muted"), 0, 1));
        Ui.Put(head, Ui.Gap(text, 10, 0), 1); Ui.Put(head, Ui.Glyph("right", 15, "Subtle"), 2); box.Children.Add(head);
        // A drive with no known total shows 0 on the bar, a placeholder text and an empty percent
        // label instead of dividing by zero.
        var bar = Ui.Progress(drive.Hue); bar.Value = drive.Total > 0 ? drive.Used / drive.Total * 100 : 0; Ui.Name(bar, drive.Name + " 已用空间"); box.Children.Add(Ui.Gap(bar, 0, 11));
        var cap = Ui.Grid("*,Auto"); Ui.Put(cap, Ui.Text(drive.Total > 0 ? $"{drive.Used:0.00} TB / {drive.Total:0.00} TB" : "容量待获取", 11.5, "Muted")); Ui.Put(cap, Ui.Text(drive.Total > 0 ? bar.Value.ToString("0") + "%" : "", 11.5, "Muted"), 1); box.Children.Add(Ui.Gap(cap, 0, 5));
        var card = Ui.Box(box, "Card", "Line", 0, 8); card.Padding = new Thickness(15, 12, 14, 10);
        return Ui.Hit("打开 " + drive.Name, card, () => Navigate("我的文件", drive.Root, "", true));
    }
    /// <summary>
    /// Compares calendar dates against the local today, so a time from yesterday at 23:59 reads as
    /// yesterday with its clock time, and anything older shows only the date.
    /// </summary>
    private string When(DateTime time)
    {
        if (time.Date == DateTime.Today) return "今天 " + time.ToString("HH:mm");
        if (time.Date == DateTime.Today.AddDays(-1)) return "昨天 " + time.ToString("HH:mm");
        return time.ToString("yyyy-MM-dd");
    }
    private FrameworkElement RecentTable()
    {
        var panel = Ui.Stack();
        if (!data.Recent.Any())
        {
            // The empty state text depends on whether recent file tracking is switched on in
            // preferences.
            return Ui.Box(Ui.Empty("recent", Pref.RecentEnabled ? "尚无最近打开的文件" : "最近文件记录已关闭", "可在设置的「界面与媒体」中调整最近文件偏好。"), "Card", "Line", 0, 8);
        }
        // The header and every row use the same column ratios, so the columns line up.
        var head = Ui.Grid("2.25*,1.12*,1.02*,.56*"); head.Height = 30;
        int c = 0;
        foreach (var text in new[] { "名称", "所在网盘", "最近打开", "大小" }) Ui.Put(head, Ui.Text(text, 11.5, "Muted"), c++);
        panel.Children.Add(Ui.Pad(Ui.Box(head, "Soft", null), 16, 0));
        foreach (var file in data.Recent.Take(4))
        {
            panel.Children.Add(Ui.Rule());
            var grid = Ui.Grid("2.25*,1.12*,1.02*,.56*"); grid.Height = 45;
            var name = Ui.Grid("Auto,*"); Ui.Put(name, Art.File(file, 27)); Ui.Put(name, Ui.Gap(Ui.Text(file.Name, 13), 10, 0), 1); Ui.Put(grid, name);
            Ui.Put(grid, Ui.Row(Ui.Dot(file.Drive.Hue, 6), Ui.Gap(Ui.Text(file.Drive.Name, 12.5, "Muted"), 7)), 1);
            // Every recent entry needs an Opened time; `.Value` throws on an entry without one.
            Ui.Put(grid, Ui.Text(When(file.Opened.Value), 12.5, "Muted"), 2); Ui.Put(grid, Ui.Text(file.Size, 12.5, "Muted"), 3);
            var row = Ui.Hit("查看 " + file.Name, Ui.Gap(grid, 16, 0, 16, 0), () => OpenEntry(file));
            panel.Children.Add(row);
        }
        return Ui.Box(panel, "Card", "Line", 0, 8);
    }
    private static Stream SampleStream(string sample)
    {
        // The resource name is the fixed prefix plus the sample name. A missing resource raises
        // IOException instead of returning null.
        return typeof(Shell).Assembly.GetManifestResourceStream("dramelio.Samples." + sample) ?? throw new IOException("示例资源不可用");
    }
    private static BitmapImage SampleImage(string name)
    {
        // Images are cached by name, so each sample is decoded only once per process.
        if (previewImages.TryGetValue(name, out var cached)) return cached;
        using var stream = SampleStream(name);
        var image = new BitmapImage();
        image.BeginInit();
        // OnLoad reads the whole stream during EndInit, which is needed because the `using` closes
        // the stream when the method returns. Freezing makes the image read-only so it can be
        // shared from the cache.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = stream;
        image.EndInit();
        image.Freeze();
        previewImages.Add(name, image);
        return image;
    }
}
