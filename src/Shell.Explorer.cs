/*
 * Builds the file-browsing side of the main window: the Explorer page, the single-drive header,
 * toolbars, the context menu and the filter dialog, plus the commands they trigger. Each piece
 * reads the window's shared view state (page, folder, category, sort, filters, selection,
 * filePageIndex) and rebuilds from scratch. Commands change that state or the entries, then call
 * Refresh(true) or Done so the page is rebuilt from the new values. Entries and DriveEntries are
 * the one source of the listed items, so the footer count, the pager and RevealRemote all agree on
 * order and paging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Application = System.Windows.Application;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Orientation = System.Windows.Controls.Orientation;
using Path = System.IO.Path;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace dramelio {
    internal sealed partial class Shell : Window {
        /// <summary>
        /// Builds the header for a single-drive page: a breadcrumb row, a short line describing the
        /// page, an optional quick-access strip of pinned folders, and the category tabs.
        /// </summary>
        FrameworkElement SingleHeader() {
            var stack = Ui.Stack(); var row = Ui.Row();
            var crumbs = new Stack<Entry>();
            // Crumbs come only from the current folder on the "我的文件" page. Pushing from leaf to
            // root makes the stack enumerate root first. Any other page falls back to the drive
            // root alone.
            for (var f = page == "我的文件" ? folder : null; f != null; f = f.Parent) crumbs.Push(f);
            if (crumbs.Count == 0) crumbs.Push(ActiveDrive.Root);
            foreach (var dir in crumbs) {
                // A separator glyph goes before every crumb except the first.
                if (row.Children.Count > 0) row.Children.Add(Ui.Glyph("right", 12, "Subtle"));
                var b = Ui.ActionButton(dir.Name, () => Navigate("我的文件", dir), dir.Parent == null ? "cloud" : null, "link");
                b.MinHeight = 24; b.Padding = new Thickness(4, 1, 4, 1); b.MaxWidth = 170; row.Children.Add(b);
            }
            var desc = page == "本盘搜索" ? $"匹配“{query}”" : page == "媒体库" ? "图片、音频与视频" : page == "我的星标" ? "已标记的文件与文件夹" : page == "本盘最近" ? "按打开时间排列" : "当前目录";
            row.Children.Add(Ui.Gap(Ui.Text(" /  " + desc, 12, "Muted"), 3, 0, 0, 0));
            var scroll = new ScrollViewer { Content = row, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled, Focusable = false };
            stack.Children.Add(Ui.Gap(scroll, 0, 4, 0, 0));
            // Quick access shows only at the drive root of "我的文件" and only when the window is at
            // least 670 high, so small windows keep room for the list.
            if (page == "我的文件" && folder?.Parent == null && ActualHeight >= 670) {
                var pinned = ActiveDrive.Root.Descendants().Where(f => f.IsFolder && f.Pinned).ToList();
                if (pinned.Count > 0) {
                    stack.Children.Add(Ui.Gap(Ui.Text("快捷访问", 13, "Muted", true), 0, 12, 0, 6));
                    var pins = new WrapPanel();
                    for (var i = 0; i < pinned.Count; ++i) {
                        // Tile colors cycle every three pins: the first, fourth and seventh are
                        // Violet, the second and fifth Teal, the rest Blue.
                        var entry = pinned[i]; var color = i % 3 == 0 ? "Violet" : i % 3 == 1 ? "Teal" : "Blue";
                        var grid = Ui.Grid("Auto,*,Auto", "*");
                        Ui.Put(grid, Ui.Box(Ui.Glyph("folder", 23, color), color + "Soft", null, 8, 8), 0, 0);
                        Ui.Put(grid, Ui.Gap(Ui.Stack(Ui.Text(entry.Name, 13, "Text", true), Ui.Text(entry.Children.Count + " 个项目", 11)), 10, 0, 0, 0), 1, 0);
                        Ui.Put(grid, Ui.Glyph("right", 13, "Subtle"), 2, 0);
                        var hit = Ui.Hit("快捷访问 " + entry.Name, Ui.Box(grid, "Card", "Line", 10, 7), () => Navigate("我的文件", entry));
                        // Tiles take a third of the pane, clamped to 158–240. A PaneWidth of 700
                        // gives (700-22)/3 = 226. A width of 400 gives 126, which is raised to
                        // 158.
                        hit.Width = Math.Min(240, Math.Max(158, (PaneWidth - 22) / 3));
                        hit.Margin = new Thickness(0, 0, 7, 4);
                        pins.Children.Add(hit);
                    }
                    stack.Children.Add(new ScrollViewer { Content = pins, MaxHeight = 75, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
                }
            }
            var cats = page == "媒体库" ? new[] { "全部", "视频", "音频", "图片" } : Categories;
            // Changing a tab resets paging and clears the selection before the rebuild, so an old
            // page index or a hidden selected item cannot carry over.
            if (page != "本盘最近") stack.Children.Add(Ui.Gap(Tabs(cats, category, x => { category = x; filePageIndex = 0; selection.Clear(); Refresh(true); }), 0, 8, 0, 5));
            return Ui.Gap(stack, 0, 0, 0, 4);
        }
        /// <summary>
        /// Picks the source set for the current single-drive page, then applies the category, star
        /// and tag filters. The recent list skips these filters.
        /// </summary>
        IEnumerable<Entry> DriveEntries() {
            var d = ActiveDrive;
            var src = page == "本盘最近" ? data.Recent.Where(f => f.Drive == d) :
                page == "我的星标" ? d.Root.Descendants().Where(f => f.Starred) :
                page == "媒体库" ? d.Root.Descendants().Where(f => new[] { "视频", "图片", "音频" }.Contains(Workspace.Category(f))) :
                page == "本盘搜索" ? d.Root.Descendants().Where(f => HasText(f.Name, query) || f.Tags.Any(t => HasText(t, query)) || HasText(f.Note, query)) :
                deepFilter ? folder.Descendants() : (IEnumerable<Entry>)folder.Children;
            if (page == "本盘最近") return src;
            // An empty tagFilter turns the tag test off. Otherwise an entry passes if any of its
            // tags contains the filter text.
            return src.Where(f => (category == "全部" || Workspace.Category(f) == category) && (!filterStar || f.Starred) && (tagFilter.Length == 0 || f.Tags.Any(t => HasText(t, tagFilter))));
        }
        /// <summary>
        /// Case-insensitive substring test in the current culture. An empty term matches every
        /// value, because IndexOf of an empty string returns 0.
        /// </summary>
        static bool HasText(string value, string term) => value.IndexOf(term, StringComparison.CurrentCultureIgnoreCase) >= 0;
        /// <summary>
        /// The checks run in a fixed order. On search the search message wins even when filters are
        /// on. Active filters come next, so a filtered empty list offers to clear them rather than
        /// to add files.
        /// </summary>
        FrameworkElement SingleEmpty() {
            if (page == "本盘搜索") return Ui.Empty("search", "没有找到匹配的项目", "试试其他文件名、标签或备注。");
            if (category != "全部" || filterStar || tagFilter.Length > 0) return Ui.Empty("filter", "没有符合筛选条件的项目", "调整类型或清除筛选条件。", Ui.ActionButton("清除筛选", ResetFilter, null, "surface"));
            if (page == "我的星标") return Ui.Empty("star", "还没有星标项目", "在文件列表选中项目，然后点击星标。");
            if (page == "媒体库") return Ui.Empty("film", "媒体库为空", "此处汇集当前网盘里的图片、视频和音频。");
            if (page == "本盘最近") return Ui.Empty("recent", "没有最近打开记录", "开启最近文件记录并打开文件后，会出现在这里。");
            return Ui.Empty("folder", "文件夹为空", "上传文件或创建第一个子目录。", Ui.ActionButton("新建文件夹", NewFolder, "plus", "surface"));
        }
        /// <summary>
        /// Clears every filter, including deepFilter, and goes back to the first page before
        /// rebuilding.
        /// </summary>
        void ResetFilter() { category = "全部"; filterStar = deepFilter = false; tagFilter = ""; filePageIndex = 0; Refresh(true); }
        FrameworkElement SingleActions() {
            var bar = new WrapPanel();
            // With no selection the bar offers creation and upload commands. With a selection it
            // offers commands that act on the selected items.
            if (selection.Count == 0) {
                if (page == "我的文件") {
                    bar.Children.Add(Ui.ActionButton("上传文件", UploadFiles, symbol: "upload", style: "primary"));
                    Button uploadMenu = null;
                    // uploadMenu is declared before the lambda so the popup can use the button as
                    // its PlacementTarget. The variable is assigned before any click can run the
                    // lambda.
                    uploadMenu = Ui.IconButton("更多上传方式", "down", () => {
                        var popup = new System.Windows.Controls.ContextMenu { PlacementTarget = uploadMenu, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
                        AddMenu(popup, "上传文件", UploadFiles); AddMenu(popup, "上传文件夹", UploadFolder); AddMenu(popup, "续传未完成的上传", ResumeUpload);
                        popup.IsOpen = true;
                    }, "Muted"); uploadMenu.Width = 24; uploadMenu.Margin = new Thickness(-3, 1, 5, 1);
                    bar.Children.Add(uploadMenu);
                    bar.Children.Add(Ui.ActionButton("新建文件夹", NewFolder, "plus", "surface"));
                    if (ActiveDrive.CloudTasks) bar.Children.Add(Ui.ActionButton("云下载", CreateRemote, "download", "plain"));
                    if (ActiveDrive.Sharing) bar.Children.Add(Ui.ActionButton("转存分享", ImportShares, "link", "plain"));
                }
                // The label reports star, deep and tag filters. A category chosen in the tabs does
                // not change it.
                if (page != "本盘最近") bar.Children.Add(Ui.ActionButton(filterStar || deepFilter || tagFilter.Length > 0 ? "筛选已启用" : "筛选与排序", FilterDialog, "filter", "plain"));
            } else {
                bar.Children.Add(Ui.ActionButton("取消选择", () => fileList.SelectedItems.Clear(), "close", "plain"));
                // Open or preview is offered only for a single selection and acts on selected.
                if (selection.Count == 1) bar.Children.Add(Ui.ActionButton(selected.IsFolder ? "打开" : "预览", () => OpenEntry(selected), selected.IsFolder ? "folder" : "eye", "surface"));
                // The label shows "remove star" only when every selected item is already starred,
                // which matches the rule ToggleStars applies.
                bar.Children.Add(Ui.ActionButton(selection.All(f => f.Starred) ? "取消星标" : "星标", ToggleStars, "star", "plain"));
                bar.Children.Add(Ui.ActionButton("标签", EditTags, "tag", "plain"));
                if (ActiveDrive.Sharing) bar.Children.Add(Ui.ActionButton("分享", CreateShare, "link", "plain"));
                bar.Children.Add(Ui.ActionButton("复制到", () => TransferFiles(false), "copy", "surface"));
                Button more = null; more = Ui.ActionButton("更多", () => {
                    var popup = new System.Windows.Controls.ContextMenu { PlacementTarget = more, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
                    // A single item gets a plain rename of selected. Several items get the batch
                    // rename.
                    AddMenu(popup, selection.Count == 1 ? "重命名" : "批量重命名", selection.Count == 1 ? () => Rename(selected) : BatchRename);
                    AddMenu(popup, selection.All(f => f.Hidden) ? "取消隐藏" : "隐藏", ToggleHidden);
                    AddMenu(popup, selection.All(f => f.LockHours > 0) ? "解除锁定" : "锁定 24 小时", ToggleLock);
                    if (!page.StartsWith("云")) AddMenu(popup, "压缩", Compress);
                    // On the recycle bin page this entry restores the items. Elsewhere it moves
                    // them to the bin.
                    AddMenu(popup, page == "回收站" ? "还原" : "移到回收站", page == "回收站" ? Restore : TrashSelection);
                    popup.IsOpen = true;
                }, "more", "plain");
                bar.Children.Add(more);
                bar.Children.Add(Ui.Gap(Ui.Text($"已选 {selection.Count} 项", 11, "Muted"), 4, 0, 0, 0));
            }
            return bar;
        }
        /// <summary>
        /// Appends a plain menu item that runs act on click. No enable state or icon is set.
        /// </summary>
        static void AddMenu(System.Windows.Controls.ContextMenu menu, string label, Action act) {
            var item = new System.Windows.Controls.MenuItem { Header = label }; item.Click += (s, e) => act(); menu.Items.Add(item);
        }
        /// <summary>
        /// Builds the right-click menu for one entry from FileMenuActions and adds entries for job
        /// origin, sync limits, transfer retry and low space.
        /// </summary>
        System.Windows.Controls.ContextMenu SingleFileMenu(Entry file) {
            // FileMenuActions builds the file actions; the entries it lacks follow them.
            var actions = new FileMenuActions { menu = new System.Windows.Controls.ContextMenu(), shell = this, file = file };
            var menu = actions.menu;
            // The menu is rebuilt both when it is created and on every Opened. Only opening it on
            // an item outside the selection replaces the selection with that item alone; building
            // the list never does. Right-clicking inside a multi-selection keeps the whole
            // selection.
            void build() {
                actions.Build();
                if (selection.Count == 1) {
                    // Only a file that a job brought in can be found again through that job.
                    var origin = data.Jobs.FirstOrDefault(j => j.Destination == file.Parent && j.Name == file.Name);
                    if (origin != null && (file.Path != ActiveDrive.Root.Path || !page.Contains("云"))) AddMenu(menu, "定位到目录", () => RevealRemote(origin));
                }
                // Non-local connections get a blocked-sync warning for paths of 256 characters or
                // more, or paths containing ':'. This is shown only for a single selection.
                if (ActiveDrive.Provider != "本地文件夹" && (file.Path.Length >= 256 || file.Path.Contains(':')) && selection.Count == 1) {
                    AddMenu(menu, "同步受阻：路径超过 256 字符", () => data.Log("路径超过此连接可接受的长度", Severity.Warn, "文件"));
                }
                menu.Items.Add(new Separator());
                // The first job whose destination folder is among the selected items decides
                // whether the retry entry appears.
                var transfer = data.Jobs.FirstOrDefault(j => j.Destination != null && selection.Contains(j.Destination));
                if (transfer != null && (transfer.State == "失败" || transfer.Reason.Contains("被占用"))) AddMenu(menu, "重试或解除占用", () => RevealRemote(transfer));
                // Free space is clamped at 0. If UsedMB already exceeds SpaceMB, any selected item
                // with BytesMB of 0 or more triggers the warning. With 1000 MB of space and 900
                // used, a 150 MB file triggers it and a 50 MB file does not.
                if (ActiveDrive.SpaceMB > 0 && selection.Any(f => f.BytesMB >= Math.Max(0, ActiveDrive.SpaceMB - ActiveDrive.UsedMB))) AddMenu(menu, "空间不足：已暂停传输并清理残留分片", () => data.Log(ActiveDrive.Name + " 空间不足", Severity.Warn, "文件"));
            }
            build();
            menu.Opened += (s, e) => {
                // The selection is fixed before build runs, so the selection-count checks in build
                // see the item that was right-clicked.
                if (!selection.Contains(file)) { selection.Clear(); selection.Add(file); selected = file; }
                build(); AutomationProperties.SetItemStatus(menu, file.IsFolder ? "文件夹：Enter 打开。" : "文件：Enter 预览。");
            };
            return menu;
        }
        /// <summary>
        /// Builds the filter and sort dialog from the current state. The state changes only when
        /// the form is submitted, and Refresh(true) runs after that.
        /// </summary>
        void FilterDialog() {
            var type = Pick("文件类型", page == "媒体库" ? new[] { "全部", "视频", "音频", "图片" } : Categories, x => x, category);
            var order = Pick("排序依据", new[] { "名称", "大小", "修改时间" }, x => x, sort);
            var direction = Pick("顺序", new[] { "升序", "降序" }, x => x, descending ? "降序" : "升序");
            var stars = new CheckBox { Content = "仅显示星标", IsChecked = filterStar };
            // The include-subfolders option is collapsed outside "我的文件", but its stored value is
            // still written back on apply.
            var deep = new CheckBox { Content = "包含子目录", IsChecked = deepFilter, Visibility = page == "我的文件" ? Visibility.Visible : Visibility.Collapsed };
            var tag = Input("标签包含", tagFilter);
            ShowForm("筛选与排序", "应用筛选", Ui.Stack(Field("文件类型", type), Field("标签包含", tag), Field("排序依据", order), Field("顺序", direction), Ui.Gap(stars, 0, 0, 0, 8), Ui.Gap(deep, 0, 0, 0, 8)), () => {
                // Picked reads the current choice of each picker. The direction is true only for
                // "降序".
                category = Picked<string>(type); sort = Picked<string>(order); descending = Picked<string>(direction) == "降序";
                filterStar = stars.IsChecked == true; deepFilter = deep.IsChecked == true; tagFilter = tag.Text.Trim(); filePageIndex = 0;
                return null;
            }, () => Refresh(true), false, 460);
        }
        void ToggleStars() {
            // If every selected item is starred, all stars are removed. Otherwise all are starred.
            // Two starred items and one unstarred become three starred.
            var on = !selection.All(f => f.Starred);
            foreach (var f in selection) f.Starred = on;
            Done(on ? "已加星标" : "已取消星标", "文件");
        }
        void ToggleHidden() {
            // As with stars, a mixed selection hides every item.
            var on = !selection.All(f => f.Hidden);
            foreach (var f in selection) f.Hidden = on;
            Done(on ? "已隐藏" : "已取消隐藏", "文件");
        }
        void ToggleLock() {
            // Locking sets a fixed 24 hours. Unlocking sets 0. An item with any positive LockHours
            // counts as locked.
            var on = !selection.All(f => f.LockHours > 0);
            foreach (var f in selection) f.LockHours = on ? 24 : 0;
            Done(on ? "已锁定 24 小时" : "已解除锁定", "文件");
        }
        /// <summary>
        /// One archive of the whole selection goes into the current folder, renamed on a clash.
        /// </summary>
        void Compress() {
            // A single item names the archive after its stem. Several items use a generic name.
            // AvailableName resolves any clash in the current folder.
            var name = Workspace.AvailableName(folder, (selection.Count == 1 ? Entry.Stem(selected) : "压缩包") + ".zip", false);
            // The archive size is the sum of the selected items' BytesMB.
            folder.Add(name, false, selection.Sum(f => f.BytesMB));
            Done("已压缩为 " + name, "文件");
        }
        void Restore() {
            // The matching trash records are copied to an array first, so the loop does not
            // enumerate data.Trash while data.Restore may change it.
            foreach (var item in data.Trash.Where(r => selection.Contains(r.File)).ToArray()) data.Restore(item);
            Done("已还原所选项目", "回收站");
        }
        /// <summary>
        /// Paused and failed uploads into the active drive run again; ToggleTask checks a failed
        /// one against the daily quota first.
        /// </summary>
        void ResumeUpload() {
            // The job list is captured before toggling, because ToggleTask changes job states
            // while the loop runs.
            var unfinished = data.Jobs.Where(j => j.Kind == "上传" && j.TargetDrive == ActiveDrive && (j.State == "已暂停" || j.State == "失败")).ToList();
            foreach (var job in unfinished) ToggleTask(job);
            // The count is taken after toggling and includes only jobs now "进行中". A failed job
            // held back by the quota is not counted.
            Notify(unfinished.Count == 0 ? "没有未完成的上传" : "已续传 " + unfinished.Count(j => j.State == "进行中") + " 项上传");
        }
        IEnumerable<Transfer> ScopedJobs() {
            if (page == "云下载") return data.Jobs.Where(j => j.Kind == "云下载" && j.TargetDrive == ActiveDrive);
            // && binds tighter than ||, so this keeps uploads into this drive or downloads out of
            // it.
            if (page == "本盘传输") return data.Jobs.Where(j => j.Kind == "上传" && j.TargetDrive == ActiveDrive || j.Kind == "下载" && j.SourceDrive == ActiveDrive);
            return data.Jobs;
        }
        void RevealRemote(Transfer job) {
            // The file is found again by name inside the job's destination. It must also still be
            // in data.Files, or the user is told it moved.
            var file = job.Destination?.Children.FirstOrDefault(f => f.Name == job.Name);
            if (file == null || !data.Files.Contains(file)) { Notify("文件已移动或更名"); return; }
            // Navigate runs before the selection is set, so the new folder is shown with the
            // target selected.
            Navigate("我的文件", file.Parent); selected = file; selection.Add(file);
            // Jumps to the page that holds the file. IndexOf returns -1 when the file is filtered
            // out, which is clamped to page 0. At index 57 with a page size of 25, the page is 2.
            filePageIndex = Math.Max(0, Entries().ToList().IndexOf(file)) / Pref.PageSize;
            Refresh(true);
        }
        FrameworkElement Unsupported(string name) => AdminPage(name, null, null, Ui.Empty("cloud", "这个连接未提供" + name, ActiveDrive.Name + " 可继续使用文件浏览、复制与本机传输。"));
        FrameworkElement ExtensionPage() => AdminPage("扩展", null, null, Ui.Empty("grid", "尚未安装扩展", "选用插件后，独立工具会出现在这里。"));

        /// <summary>
        /// Lays out five grid rows: title with view toggles, header or path bar, selection bar,
        /// file body and footer.
        /// </summary>
        FrameworkElement ExplorerPage() {
            var layout = Ui.Grid("*", "Auto,Auto,Auto,*,Auto");
            var tools = Ui.Row();
            if (page == "文件浏览") tools.Children.Add(ViewToggle("目录树", "tree", treeShown, () => { treeShown = !treeShown; Refresh(true); }));
            tools.Children.Add(ViewToggle("列表视图", "list", !tiles, () => { tiles = false; Refresh(true); }));
            tools.Children.Add(ViewToggle("网格视图", "grid", tiles, () => { tiles = true; Refresh(true); }));
            tools.Children.Add(ViewToggle("详情窗格", "pane", detailsShown, () => { detailsShown = !detailsShown; Refresh(true); }));
            var title = Ui.Heading(DisplayTitle(), tools, 28);
            Ui.Put(layout, title, 0, 0);
            if (IsSingle) Ui.Put(layout, SingleHeader(), 0, 1);
            if (page == "文件浏览") Ui.Put(layout, Ui.Gap(PathBar(), 0, 13, 0, 9), 0, 1);
            else if (!IsSingle) Ui.Put(layout, Ui.Gap(Ui.Text(page == "搜索结果" ? $"所有网盘中匹配“{query}”的项目" : "按最近打开时间排列", 13, "Muted"), 0, 9, 0, 10), 0, 1);
            // A folder marked as failed replaces the body with a retry card and returns early.
            // That layout has no selection bar, file body or footer.
            if (page == "文件浏览" && folder != null && folder == failedFolder) {
                var card = Ui.Empty("warn", "暂时无法读取此目录", $"未能获取“{folder.Name}”的文件列表。可以重试，或从左侧切换到其他网盘。", Ui.ActionButton("重试", () => { failedFolder = null; data.Log("已重新读取目录", Severity.Info, "工作区"); Refresh(true); Notify("已重新载入目录"); }, "retry", "primary"));
                card.VerticalAlignment = VerticalAlignment.Center;
                Ui.Put(layout, Ui.Box(card, "Card", "Line", 0, 8), 0, 3);
                return layout;
            }
            selectionBar = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch };
            Ui.Put(layout, Ui.Gap(selectionBar, 0, 0, 0, 9), 0, 2);
            fileBody = Ui.Grid("*", "*");
            Ui.Put(layout, fileBody, 0, 3);
            // Runs once selectionBar and fileBody have both been created and placed in the layout.
            BuildFileBody();
            var footer = Ui.Grid("*,Auto", "*"); var count = Entries().Count();
            Ui.Put(footer, Ui.Text(count + " 个项目", 11.5, "Muted"), 0, 0);
            if (count > Pref.PageSize) {
                // Rounds up: 51 items at 25 per page gives 3 pages.
                var pages = (count + Pref.PageSize - 1) / Pref.PageSize;
                var prev = Ui.IconButton("上一页", "back", () => { filePageIndex--; Refresh(true); }, "Muted");
                // Previous is disabled on the first page and next on the last, so the pager
                // buttons cannot move filePageIndex out of range.
                prev.IsEnabled = filePageIndex > 0;
                var next = Ui.IconButton("下一页", "right", () => { filePageIndex++; Refresh(true); }, "Muted");
                next.IsEnabled = filePageIndex + 1 < pages;
                var pager = Ui.Row(prev, Ui.Text(filePageIndex + 1 + " / " + pages, 12, "Muted"), next);
                Ui.Put(footer, pager, 1, 0);
            } else Ui.Put(footer, Ui.Text("双击或按 Enter 打开", 11.5, "Muted"), 1, 0);
            Ui.Put(layout, Ui.Gap(footer, 0, 9, 0, 0), 0, 4);
            return layout;
        }
        /// <summary>
        /// A toolbar button that shows its on or off state by its color and background. It also
        /// reports that state to UI Automation as its item status.
        /// </summary>
        Button ViewToggle(string title, string icon, bool active, Action run) {
            var btn = Ui.IconButton(title, icon, run, active ? "Accent" : "Muted");
            btn.Margin = new Thickness(1, 0, 1, 0);
            btn.Background = active ? Ui.BrushOf("Selected") : System.Windows.Media.Brushes.Transparent;
            AutomationStatus(btn, active ? "已选中" : "未选中");
            return btn;
        }
        static void AutomationStatus(System.Windows.DependencyObject item, string status) {
            System.Windows.Automation.AutomationProperties.SetItemStatus(item, status);
        }
        FrameworkElement PathBar() {
            var row = Ui.Row();
            // Back and forward are enabled only when historyIndex has an entry on that side of the
            // history list.
            var back = Ui.IconButton("后退 · Alt+←", "back", () => Travel(-1), "Muted"); back.IsEnabled = historyIndex > 0; row.Children.Add(back);
            var forward = Ui.IconButton("前进 · Alt+→", "forward", () => Travel(1), "Muted"); forward.IsEnabled = historyIndex < history.Count - 1; row.Children.Add(forward);
            row.Children.Add(Ui.Gap(new Border { Width = 1, Height = 16, Background = Ui.BrushOf("Line") }, 5, 0, 8, 0));
            // The "所有网盘" crumb clears the folder and goes to the drive overview. It is highlighted
            // as a link only when no folder is open.
            row.Children.Add(Ui.ActionButton("所有网盘", () => Navigate("文件浏览", null), "cloud", folder == null ? "link" : "plain"));
            var crumbs = new Stack<Entry>();
            for (var f = folder; f != null; f = f.Parent) crumbs.Push(f);
            foreach (var dir in crumbs) {
                row.Children.Add(Ui.Glyph("right", 12, "Subtle"));
                var b = Ui.ActionButton(dir.Name, () => Navigate("文件浏览", dir), null, dir == folder ? "link" : "plain");
                // Long crumb names are capped at 185 wide, and the tooltip shows the full path.
                b.MaxWidth = 185; b.ToolTip = dir.Path; row.Children.Add(b);
            }
            return new ScrollViewer { Content = row, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled, Focusable = false };
        }
        /// <summary>
        /// Returns the listed items in display order. The footer count and RevealRemote depend on
        /// this same order for paging.
        /// </summary>
        IEnumerable<Entry> Entries() {
            if (page == "本盘最近") return DriveEntries();
            if (!IsSingle && page != "搜索结果" && page == "最近文件") return data.Recent;
            IEnumerable<Entry> src = IsSingle ? DriveEntries()
                : page == "搜索结果" ? data.Files.Concat(data.Drives.Select(d => d.Root)).Where(f => f.Name.IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0)
                : (folder?.Children ?? data.Drives.Select(x => x.Root));
            // Sorting a bool in descending order puts folders first. The chosen direction applies
            // only to the second key, so folders lead in both directions. Any sort value other
            // than size or modified time sorts by name.
            var ordered = src.OrderByDescending(f => f.IsFolder);
            return sort == "大小"
                ? (descending ? ordered.ThenByDescending(f => f.BytesMB) : ordered.ThenBy(f => f.BytesMB))
                : sort == "修改时间"
                    ? (descending ? ordered.ThenByDescending(f => f.Modified) : ordered.ThenBy(f => f.Modified))
                    : (descending ? ordered.ThenByDescending(f => f.Name, StringComparer.CurrentCultureIgnoreCase) : ordered.ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase));
        }
        /// <summary>
        /// Rebuilds after a job changes files. If the file body has not been built, only the
        /// navigation is rebuilt.
        /// </summary>
        void RefreshFilesAfterJob() {
            if (fileBody == null) { BuildNav(); return; }
            // Focus is recorded before Refresh, which rebuilds the list. Afterwards focus returns
            // to the selected item's container if it is a ListBoxItem, or else to the list.
            var keepFileFocus = fileList?.IsKeyboardFocusWithin == true;
            Refresh(true);
            if (keepFileFocus && fileList != null) {
                if (fileList.SelectedItem is ListBoxItem item) item.Focus();
                else fileList.Focus();
            }
        }
    }
}
