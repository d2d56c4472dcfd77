/*
 * Builds part of the main window's admin pages: a generic option editor form, the live and
 * archived log views, a performance chart, and the drive sidebar with its switcher menu and
 * capacity footer. Live logs are drawn by DrawLogs from shared fields logFilter, logKeyword,
 * clearedThrough and autoScroll, and the scroll viewer it creates is stored in logScroll so the
 * next redraw can restore the position. The performance page builds its tiles and canvas once and
 * installs perfUpdate, a closure that rewrites the values and the curve from monitor.Samples.
 * Buttons and canvas resizing call perfUpdate instead of rebuilding the page. Drive navigation
 * resolves the active drive from activeDrive, falling back to data.Studio, and reuses per-drive
 * folders kept in remembered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace dramelio
{
    internal sealed partial class Shell : Window
    {
        /// <summary>
        /// Creates a choice option: a non-null Choices makes EditOptions render a picker instead of
        /// a text box, and put becomes the Commit callback run on apply.
        /// </summary>
        private Option OneOf(string label, string value, string[] choices, Action<string> put)
        {
            return new Option { Label = label, Value = value, Choices = choices, Commit = put };
        }

        /// <summary>
        /// Adds one form row per option and a reader closure per row, in the same order as options,
        /// so value i always belongs to options[i]. On apply every value is validated before any is
        /// committed, so one failing Validate leaves all options unchanged and its message goes
        /// back to the form. After a successful apply, bandwidth is reallocated and completion is
        /// reported for the module.
        /// </summary>
        private void EditOptions(string title, string module, params Option[] options)
        {
            var body = Ui.Stack();
            var read = new List<Func<string>>();
            foreach (var field in options)
            {
                if (field.Choices != null)
                {
                    var box = Pick(field.Label, field.Choices, x => x, field.Value);
                    body.Children.Add(Field(field.Label, box));
                    read.Add(() => Picked<string>(box));
                }
                else
                {
                    var box = Input(field.Label, field.Value);
                    // Multiline fields accept Enter, wrap and scroll, with input capped at 4000
                    // characters.
                    if (field.Multiline) { box.AcceptsReturn = true; box.MaxLength = 4000; box.MinHeight = 84; box.TextWrapping = TextWrapping.Wrap; box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto; }
                    body.Children.Add(Field(field.Label, box));
                    // Text input is trimmed before validation and commit; picker values are passed
                    // as picked.
                    read.Add(() => box.Text.Trim());
                }
            }
            ShowForm(title, "应用", body, () =>
            {
                // Reads every field first so that validation and commit both see the same
                // snapshot.
                var values = read.Select(f => f()).ToArray();
                for (var i = 0; i < options.Length; i++)
                {
                    // Validate is optional; a missing validator or a null result counts as valid,
                    // and the first non-null message stops the apply.
                    var problem = options[i].Validate?.Invoke(values[i]);
                    if (problem != null) return problem;
                }
                // Reached only when every value passed, which keeps the commit all-or-nothing.
                for (var i = 0; i < options.Length; i++) options[i].Commit(values[i]);
                return null;
            }, () => { data.AllocateBandwidth(); Done("已应用" + title, module); }, false, 460);
        }

        /// <summary>
        /// Journal callback that redraws only while the live log tab is on screen and its host
        /// exists.
        /// </summary>
        private void OnJournalAdded() { if (page == "日志" && logTab == "实时日志" && liveLogHost != null) DrawLogs(); }
        /// <summary>
        /// Maps severity to a badge colour key: Error to Danger, Warn to Gold, Debug and Trace to
        /// Violet, anything else to Blue.
        /// </summary>
        private static string LevelHue(Severity level) { return level == Severity.Error ? "Danger" : level == Severity.Warn ? "Gold" : level == Severity.Debug || level == Severity.Trace ? "Violet" : "Blue"; }
        private IEnumerable<JournalEntry> FilteredLogs()
        {
            // logFilter holds a Severity name, which the level picker fills from Enum.GetNames, so
            // it parses back to the enum.
            var level = (Severity)Enum.Parse(typeof(Severity), logFilter);
            // Keeps terminal entries with ids above clearedThrough, a level at or above the parsed
            // one by enum value, and a keyword found in "module message" case-insensitively; an
            // empty keyword matches every entry because IndexOf of an empty string returns 0.
            return data.Journal.Entries.Where(e => e.Terminal && e.Id > clearedThrough && e.Level >= level && (e.Module + " " + e.Message).IndexOf(logKeyword, StringComparison.CurrentCultureIgnoreCase) >= 0);
        }
        private FrameworkElement LogsPage()
        {
            // Changing the tab stores logTab and rebuilds the page, which swaps the live list for
            // the archive list.
            var tabs = Tabs(new[] { "实时日志", "日志文件" }, logTab, x => { logTab = x; Refresh(false); });
            var options = Ui.ActionButton("日志输出设置", () => OpenSettings("日志设置"), "settings", "surface");
            return AdminPage("日志", options, tabs, logTab == "实时日志" ? LiveLogs() : ArchiveLogs(), logTab != "实时日志");
        }

        /// <summary>
        /// Lays out four rows: toolbar, column header, the list host and a footer with count and
        /// auto-scroll switch. Assigning liveLogHost here is what lets DrawLogs and OnJournalAdded
        /// draw at all, and DrawLogs fills it before the page is returned.
        /// </summary>
        private FrameworkElement LiveLogs()
        {
            var page = Ui.Grid("*", "Auto,Auto,*,Auto");
            var toolbar = Ui.Grid("Auto,Auto,12,Auto,*,Auto", "*");
            toolbar.Put(Ui.Text("最低级别", 12, "Muted"), 0, 0);
            toolbar.Put(Ui.Gap(Choice("日志筛选级别", Enum.GetNames(typeof(Severity)), logFilter, x => { logFilter = x; DrawLogs(); }, 92), 8, 0, 0, 0), 1, 0);
            toolbar.Put(Ui.Text("查找", 12, "Muted"), 3, 0);
            var search = Input("搜索日志", logKeyword);
            search.MaxWidth = 280;
            search.HorizontalAlignment = HorizontalAlignment.Stretch;
            search.ToolTip = "搜索模块或消息";
            // Each keystroke updates the keyword and redraws the list at once.
            search.TextChanged += (s, e) => { logKeyword = search.Text; DrawLogs(); };
            toolbar.Put(Ui.Gap(search, 8, 0, 10, 0), 4, 0);
            // Clearing only hides entries: the last journal id becomes the cutoff in FilteredLogs,
            // while the journal and archives stay untouched.
            toolbar.Put(Ui.ActionButton("清除视图", () => { clearedThrough = data.Journal.LastId; DrawLogs(); Notify("已清除实时视图，归档仍可查看"); }, "close", "surface"), 5, 0);
            page.Put(toolbar, 0, 0);
            // These column widths must match the row grids in DrawLogs so headers line up; both
            // narrow when the pane is under 740 wide.
            var head = Ui.Grid(PaneWidth < 740 ? "75,68,72,*" : "90,82,91,*", "*");
            int hc = 0; foreach (var h in new[] { "时间", "级别", "模块", "消息" }) head.Put(Ui.Text(h, 12, "Muted"), hc++, 0);
            page.Put(Ui.Gap(Ui.Pad(Ui.Box(head, "Soft", "Line", 0, 5), 12, 9), 0, 11, 0, 0), 0, 1);
            liveLogHost = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
            page.Put(Ui.Box(liveLogHost, "Card", "Line", 0, 5), 0, 2);
            var bar = Ui.Grid("*,Auto,Auto,Auto", "*");
            // logCount is written here once and updated by every DrawLogs call.
            logCount = bar.Put(Ui.Text("", 12, "Muted"), 0, 0);
            bar.Put(Ui.Text("自动滚动", 12, "Muted"), 1, 0);
            // Turning auto-scroll on jumps to the bottom immediately; turning it off leaves the
            // current position.
            bar.Put(Switch("自动滚动", autoScroll, v => { autoScroll = v; if (v) logScroll?.ScrollToBottom(); }), 2, 0);
            bar.Put(Ui.ActionButton("刷新", DrawLogs, "retry", "plain"), 3, 0);
            page.Put(Ui.Gap(bar, 0, 6, 0, 0), 0, 3);
            DrawLogs();
            return page;
        }

        /// <summary>
        /// Rebuilds the whole list on each call. It saves the old viewer's offset before replacing
        /// it, then either scrolls to the bottom or restores that offset once the new viewer has
        /// loaded. It returns early if the live tab was never built.
        /// </summary>
        private void DrawLogs()
        {
            if (liveLogHost == null) return;
            var logs = FilteredLogs().ToArray();
            var offset = logScroll?.VerticalOffset ?? 0;
            logCount.Text = logs.Length + " 条记录";
            var body = Ui.Stack();
            // The empty hint depends on state: after a clear it says new events will still appear,
            // otherwise it suggests changing the level or keyword.
            if (logs.Length == 0) body.Children.Add(Ui.Empty("log", "当前视图没有记录", clearedThrough > 0 ? "新的会话事件会继续显示。也可以查看日志文件。" : "调整最低级别或搜索关键词。"));
            foreach (var entry in logs)
            {
                var grid = Ui.Grid(PaneWidth < 740 ? "75,68,72,*" : "90,82,91,*", "*");
                grid.MinHeight = 39;
                grid.Put(Ui.Text(entry.Time.ToString("HH:mm:ss"), 12, "Muted"), 0, 0);
                var level = Ui.Badge(entry.Level.ToString(), LevelHue(entry.Level));
                level.HorizontalAlignment = HorizontalAlignment.Left;
                grid.Put(level, 1, 0);
                grid.Put(Ui.Text(entry.Module, 12, "Muted"), 2, 0);
                var message = Ui.Text(entry.Message, 13);
                message.ToolTip = entry.Message;
                grid.Put(message, 3, 0);
                // Each row is a button opening a detail dialog whose timestamp includes the date
                // that the list omits.
                body.Children.Add(Ui.Hit("日志详情 " + entry.Id, Ui.Gap(grid, 12, 0, 12, 0), () => ReadDialog("日志详情", Ui.Stack(FieldText("时间", entry.Time.ToString("yyyy-MM-dd HH:mm:ss")), FieldText("级别与模块", entry.Level.ToString() + " / " + entry.Module), FieldText("消息", entry.Message)))));
                body.Children.Add(Ui.Rule());
            }
            var viewer = Ui.Scroll(body);
            logScroll = viewer;
            liveLogHost.Content = viewer;
            // Scrolling waits for Loaded because the new viewer has no layout, and so no extent,
            // until then.
            viewer.Loaded += (s, e) => { if (autoScroll) viewer.ScrollToBottom(); else viewer.ScrollToVerticalOffset(offset); };
        }

        /// <summary>
        /// Lists archives whose stream matches the filter, or all of them for the catch-all choice,
        /// newest write first.
        /// </summary>
        private FrameworkElement ArchiveLogs()
        {
            var filter = Choice("日志文件类型", new[] { "全部", "系统", "备份" }, archiveFilter, x => { archiveFilter = x; Refresh(false); }, 120);
            var head = Ui.Gap(Ui.Heading("归档文件", filter, 16), 0, 0, 0, 10);
            var body = Ui.Stack(head);
            foreach (var file in data.Journal.Archives.Where(x => archiveFilter == "全部" || x.Stream == archiveFilter).OrderByDescending(f => f.LastWrite))
            {
                var buttons = Ui.Row(Ui.ActionButton("查看", () => ReadArchive(file), "eye", "surface"), Ui.Gap(Ui.ActionButton("导出", () => ExportArchive(file), "download", "plain"), 6, 0, 0, 0));
                // Bytes are divided by 1e6 before formatting, so 2,500,000 bytes is passed as 2.5.
                var meta = file.Stream + "日志   ·   " + Entry.FormatSize(file.Bytes / 1e6) + "   ·   " + file.LastWrite.ToString("yyyy-MM-dd HH:mm");
                body.Children.Add(Ui.Gap(Ui.Box(ItemRow(file.Name, meta, buttons), "Card", "Line", 0, 8), 0, 0, 0, 8));
            }
            return body;
        }

        private void ReadArchive(LogArchive archive)
        {
            // Joins the archive lines into a read-only wrapping box that scrolls on its own beyond
            // 320 high.
            var text = new TextBox { Text = string.Join(Environment.NewLine, archive.Lines), IsReadOnly = true, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 150, MaxHeight = 320, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            Ui.Name(text, "日志文件内容");
            ReadDialog("查看日志文件", Ui.Stack(FieldText("文件名", archive.Name), text));
        }

        private void ExportArchive(LogArchive archive)
        {
            var save = new Microsoft.Win32.SaveFileDialog { Title = "导出演示日志", Filter = "日志文件 (*.log)|*.log|文本文件 (*.txt)|*.txt", FileName = archive.Name, AddExtension = true };
            // ShowDialog returns a nullable bool; only true continues, so cancel or null exits
            // without writing.
            if (save.ShowDialog(this) != true) return;
            // Only IO and access errors are caught and reported; other exceptions propagate.
            try { archive.Export(save.FileName); Notify("日志文件已导出"); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { Notify("未能写入所选位置"); }
        }

        /// <summary>
        /// Takes a first sample when history is empty and monitoring is running, so the tiles show
        /// numbers on first open.
        /// </summary>
        private FrameworkElement PerformancePage()
        {
            if (monitor.Samples.Count == 0 && !monitor.Paused) monitor.Sample(data.Jobs);
            // Pause rebuilds the page to swap its label and icon, while clear and refresh just run
            // perfUpdate on the existing controls.
            var options = Ui.Row(Ui.ActionButton(monitor.Paused ? "继续监控" : "暂停监控", () => { monitor.Paused = !monitor.Paused; monitor.ResetBaseline(); Refresh(true); }, monitor.Paused ? "play" : "pause", "surface"), Ui.Gap(Ui.ActionButton("清除历史", () => { monitor.Samples.Clear(); monitor.ResetBaseline(); perfUpdate?.Invoke(); }, "close", "plain"), 5, 0, 0, 0), Ui.ActionButton("刷新", () => { monitor.Sample(data.Jobs); perfUpdate?.Invoke(); }, "retry", "plain"));
            var content = Ui.Stack();
            var values = new TextBlock[MetricNames.Length];
            var cards = new FrameworkElement[MetricNames.Length];
            for (var index = 0; index < MetricNames.Length; index++)
            {
                // i copies index so each tile's click closure captures its own metric number.
                var i = index; values[index] = Ui.Text("—", 22, "Text", true);
                // The icon array is indexed like MetricNames and holds four entries.
                var tile = Ui.Stack(Ui.Row(Ui.Glyph(new[] { "pulse", "storage", "download", "upload" }[index], 16, MetricHues[index]), Ui.Gap(Ui.Text(MetricNames[index], 12, "Muted"), 6, 0, 0, 0)), Ui.Gap(values[index], 0, 6, 0, 0));
                // The selected metric's tile is highlighted; clicking another sets metric and
                // rebuilds the chart for it.
                cards[index] = Ui.Hit("查看" + MetricNames[index] + "曲线", Ui.Box(tile, index == metric ? "BlueSoft" : "Card", index == metric ? "Accent" : "Line", 12, 8), () => { metric = i; Refresh(true); });
            }
            content.Children.Add(Columns(cards));
            var canvas = new Canvas { Height = 169, ClipToBounds = true, Background = Ui.BrushOf("Card"), Margin = new Thickness(4, 8, 4, 0) };
            var context = Ui.Text("", 12, "Muted");
            var scale = Ui.Text("", 11.5, "Muted");
            var axis = Ui.Grid("*,Auto", "*");
            var firstTime = Ui.Text("", 11, "Muted");
            var lastTime = Ui.Text("", 11, "Muted");
            axis.Put(firstTime, 0, 0);
            axis.Put(lastTime, 1, 0);
            var panel = Ui.Stack(Ui.Heading(MetricNames[metric] + " 趋势", context, 16), Ui.Gap(scale, 0, 11, 0, 0), canvas, axis);
            content.Children.Add(Ui.Gap(Ui.Box(panel, "Card", "Line", 15, 8), 0, 12, 0, 13));
            content.Children.Add(Group("数据来源", ItemRow("CPU 与内存", "采样当前 dramelio 进程，内存为工作集，CPU 按逻辑处理器数归一化。", GlyphHost("screen")), ItemRow("下载与上传", "曲线汇总演示队列已分配的传输速率，每秒采样，最多保留 60 个点。", GlyphHost("tasks"))));
            // Closes over the tiles, labels and canvas built above, so it can be called repeatedly
            // to update them in place.
            perfUpdate = () =>
            {
                var samples = monitor.Samples;
                var last = samples.LastOrDefault();
                for (var i = 0; i < MetricNames.Length; i++) values[i].Text = last == null ? "—" : last.Values[i].ToString("0.0") + " " + MetricUnits[i];
                context.Text = (monitor.Paused ? "已暂停" : "监控中") + "   ·   " + samples.Count + " / 60 个采样点";
                // CPU, metric 0, uses a fixed 0–100 scale; other metrics use the largest sample
                // times 1.12 rounded up, at least 1, so a peak of 4.3 gives 4.816 and a ceiling of
                // 5.
                var ceiling = metric == 0 ? 100.0 : Math.Max(1, Math.Ceiling(samples.Count == 0 ? 1 : samples.Max(s => s.Values[metric]) * 1.12));
                scale.Text = "0 – " + ceiling.ToString("0") + " " + MetricUnits[metric];
                firstTime.Text = samples.FirstOrDefault()?.Time.ToString("HH:mm:ss") ?? "";
                lastTime.Text = last?.Time.ToString("HH:mm:ss") ?? "";
                // Canvas width is unknown before layout; under 4 pixels nothing is drawn, and the
                // SizeChanged handler calls again once it is sized.
                var width = canvas.ActualWidth; var height = canvas.Height; if (width < 4) return;
                canvas.Children.Clear();
                // Draws four gridlines from top to bottom; at height 169 they fall at y 1, about
                // 56.3, about 111.7 and 167.
                for (var i = 0; i <= 3; i++) canvas.Children.Add(new Line { X1 = 0, X2 = width, Y1 = 1 + i * (height - 3) / 3, Y2 = 1 + i * (height - 3) / 3, Stroke = Ui.BrushOf("Hair"), StrokeThickness = 1 });
                var line = new Polyline { Stroke = Ui.BrushOf(MetricHues[metric]), StrokeThickness = 2.1, StrokeLineJoin = PenLineJoin.Round };
                if (samples.Count > 0)
                {
                    // Spreads x by time between first and last sample; the 1e-6 floor avoids
                    // dividing by zero when there is one sample.
                    var begin = samples[0].Time; var span = Math.Max(1e-6, (last.Time - begin).TotalSeconds);
                    foreach (var sample in samples)
                    {
                        // Points sit 2 pixels inside each edge, and y is inverted so larger values
                        // rise; at width 404 a midway sample lands at x 202, and a value equal to
                        // the ceiling lands at y 2.
                        var across = Math.Max(0, Math.Min(1, (sample.Time - begin).TotalSeconds / span));
                        line.Points.Add(new Point(2 + across * (width - 4), 2 + (height - 4) * (1 - sample.Values[metric] / ceiling)));
                    }
                }
                canvas.Children.Add(line);
                if (line.Points.Count > 0)
                {
                    // Marks the newest point with a 5-pixel dot, offset by half its size to centre
                    // it.
                    var end = line.Points[line.Points.Count - 1];
                    var dot = Ui.Dot(MetricHues[metric], 5);
                    Canvas.SetLeft(dot, end.X - 2.5); Canvas.SetTop(dot, end.Y - 2.5);
                    canvas.Children.Add(dot);
                }
            };
            // Redraws on resize only while the performance page is current, since perfUpdate
            // belongs to the last page built.
            canvas.SizeChanged += (s, e) => { if (page == "性能监控") perfUpdate?.Invoke(); };
            perfUpdate();
            return AdminPage("性能监控", options, null, content, true);
        }

        private FrameworkElement GlyphHost(string icon) { return new ContentControl { Content = Ui.Glyph(icon, 18, "Muted") }; }

        private Drive ActiveDrive { get { return activeDrive ?? data.Studio; } }
        private bool IsSingle { get { return SinglePages.Contains(page); } }
        private bool RecordSearch { get { return page == "我的分享" || page == "回收站" || page == "本盘传输" || page == "云下载"; } }
        /// <summary>
        /// Reuses the remembered folder only if it still exists in data.Folders and belongs to the
        /// active drive; otherwise returns the drive root.
        /// </summary>
        private Entry LastSingleFolder()
        {
            Entry destination;
            return remembered.TryGetValue(ActiveDrive, out destination) && data.Folders.Contains(destination) && destination.Drive == ActiveDrive ? destination : ActiveDrive.Root;
        }
        /// <summary>
        /// Search and recent pages get fixed titles, and My Files shows the open folder's name
        /// unless it is at the root.
        /// </summary>
        private string DisplayTitle() { return page == "本盘搜索" ? "搜索结果" : page == "本盘最近" ? "最近打开" : page == "我的文件" && folder?.Parent != null ? folder.Name : page; }
        /// <summary>
        /// Maps known tags to colours; any other tag gets Gold.
        /// </summary>
        private static string TagHue(string tag) { return tag == "定稿" ? "Teal" : tag == "交付" ? "Violet" : tag == "素材" ? "Blue" : "Gold"; }

        private void BuildDriveNav(StackPanel n)
        {
            var d = ActiveDrive;
            // Rail mode uses a single column holding only the drive mark.
            var row = Ui.Grid(Rail ? "*" : "Auto,*,Auto", "*");
            // Cloud-task drives show a fixed label; others show the first character of Provider,
            // which therefore must be non-empty.
            var mark = Ui.Box(Ui.Text(d.CloudTasks ? "115" : d.Provider.Substring(0, 1), Rail ? 12 : 14, "OnPrimary", true), "Primary", null, 0, 8);
            mark.Width = Rail ? 31 : 40; mark.Height = Rail ? 31 : 40; ((TextBlock)mark.Child).HorizontalAlignment = HorizontalAlignment.Center;
            row.Put(mark, 0, 0);
            if (!Rail)
            {
                row.Put(Ui.Gap(Ui.Stack(Ui.Text(d.Name, 14, "Text", true), Ui.Text(d.Role, 11.5, "Muted")), 9, 0, 0, 0), 1, 0);
                row.Put(Ui.Glyph("down", 13, "Muted"), 2, 0);
            }
            // Declared before assignment so the click lambda can pass the button itself as the
            // menu anchor.
            Button selector = null;
            selector = Ui.Hit("切换网盘账户", Ui.Box(row, "Card", "Line", Rail ? 4 : 10, 8), () => DriveMenu(selector));
            selector.ToolTip = "切换网盘账户";
            n.Children.Add(Ui.Gap(selector, 0, 4, 0, 8));
            // Local helper that hides the member NavItem and calls it through this; My Files opens
            // the remembered folder, every other page the drive root, and a null label falls back
            // to the page name.
            void NavItem(string dest, string glyph, string label) => n.Children.Add(this.NavItem(label ?? dest, glyph, () => Navigate(dest, dest == "我的文件" ? LastSingleFolder() : d.Root), page == dest));
            GroupLabel(n, "文件库", 4);
            NavItem("我的文件", "folder", null);
            NavItem("我的星标", "star", null);
            NavItem("本盘最近", "recent", "最近打开");
            NavItem("媒体库", "film", null);
            GroupLabel(n, "网盘操作", 13);
            // Cloud download and sharing entries appear only for drives that support them.
            if (d.CloudTasks) NavItem("云下载", "download", null);
            if (d.Sharing) NavItem("我的分享", "link", null);
            NavItem("回收站", "trash", null);
            NavItem("本盘传输", "tasks", null);
        }
        /// <summary>
        /// Opens a menu below the selector listing every drive, with the active one checked, plus a
        /// link to account management.
        /// </summary>
        private void DriveMenu(Button anchor)
        {
            var menu = new System.Windows.Controls.ContextMenu { PlacementTarget = anchor, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
            foreach (var drive in data.Drives)
            {
                var item = new System.Windows.Controls.MenuItem { Header = drive.Name + "  ·  " + drive.Role, IsCheckable = true, IsChecked = drive == ActiveDrive };
                // Applies the same remembered-folder rule as LastSingleFolder, but for the clicked
                // drive.
                item.Click += (s, e) => { Entry destination; Navigate("我的文件", remembered.TryGetValue(drive, out destination) && data.Folders.Contains(destination) && destination.Drive == drive ? destination : drive.Root); };
                menu.Items.Add(item);
            }
            menu.Items.Add(new System.Windows.Controls.Separator());
            AddMenu(menu, "管理网盘账户", () => Navigate("网盘账户", null));
            menu.IsOpen = true;
        }
        private void DriveFooter(StackPanel foot)
        {
            var d = ActiveDrive;
            // Capacity is hidden in rail mode and when Total is zero, which also keeps the
            // percentage from dividing by zero.
            if (!Rail && d.Total > 0)
            {
                // Percentage of used space, so 1.2 TB used of 4 TB gives 30 and shows "30%".
                var bar = Ui.Progress(d.Hue, 4); bar.Value = 100.0 * d.Used / d.Total;
                foot.Children.Add(Ui.Gap(Ui.Stack(Ui.Heading("网盘容量", Ui.Text(bar.Value.ToString("0") + "%", 11, "Muted"), 12), Ui.Gap(bar, 0, 7, 0, 0), Ui.Gap(Ui.Text(d.Used.ToString("0.##") + " TB / " + d.Total.ToString("0.##") + " TB", 11, "Muted"), 0, 4, 0, 0)), 9, 1, 9, 8));
            }
            foot.Children.Add(NavItem("网盘设置", "settings", () => Navigate("网盘设置", d.Root), page == "网盘设置"));
        }
    }
}
