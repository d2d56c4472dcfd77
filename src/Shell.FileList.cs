/*
 * Builds the shell window's file area from scratch on every call. It has an optional directory
 * tree, the file list (rows or tiles) and an optional properties pane, with column widths and
 * visible columns chosen from PaneWidth, the page and the pane flags. BuildFileBody pages the
 * entries, renders them and keeps the shared `selection` and `selected` fields in step with the
 * ListBox. UpdateFileActions and UpdateDetails then redraw the action bar and the properties pane
 * from that same state. Menus, the tree, double-clicks and the name forms change page, folder,
 * sort or selection, then call Navigate or Refresh(true).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace dramelio
{
    internal sealed partial class Shell : Window
    {
        /// <summary>
        /// Clears and refills fileBody, replaces fileList and detailHost with new instances, and
        /// prunes the selection to the visible page before redrawing the action bar and details.
        /// </summary>
        void BuildFileBody()
        {
            // Below 890 pixels the layout is narrow: the tree yields to the details pane, and the
            // details pane overlays the list instead of taking its own column.
            bool narrow = PaneWidth < 890;
            bool tree = treeShown && page == "文件浏览";
            if (narrow && detailsShown) tree = false;
            fileBody.Children.Clear();
            fileBody.ColumnDefinitions.Clear();
            // Uses the same 890 threshold as `narrow`, so the tree is 128 wide when narrow and 152
            // otherwise.
            if (tree) fileBody.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(PaneWidth < 890 ? 128 : 152) });
            fileBody.ColumnDefinitions.Add(new ColumnDefinition());
            if (detailsShown && !narrow) fileBody.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(236) });
            if (tree) Ui.Put(fileBody, Ui.Gap(DirectoryTree(), 0, 0, 8, 0), 0);
            int fileColumn = tree ? 1 : 0;
            // Two rows: a 33-pixel header row for list mode (0 in tile mode) and the list or empty
            // state in row 1.
            Grid body = Ui.Grid("*", tiles ? "0,*" : "33,*");
            // The time column is dropped when the tree and details are both shown, or when details
            // are shown below 900 pixels.
            bool withTime = !(tree && detailsShown) && !(detailsShown && PaneWidth < 900);
            // The drive column appears only outside single mode, away from the file-browsing page,
            // and when wide or with details hidden.
            bool withDrive = !IsSingle && page != "文件浏览" && (PaneWidth >= 890 || !detailsShown);
            // Star widths per column set. With drive and time the columns are name, drive, size,
            // time; without either they are just name and size.
            string listColumns = withDrive ? withTime ? "2.15*,1.03*,.68*,1.12*" : "2*,1*,.68*" : withTime ? "2.6*,.7*,1.12*" : "2.6*,.8*";
            // This is the same condition as `withTags` below. Here `withDrive` is false and
            // `withTime` is true, so the four columns are name, tag, size, time.
            if (IsSingle && PaneWidth >= 800 && !detailsShown) listColumns = "2.55*,1.05*,.72*,1.05*";
            if (!tiles)
            {
                Grid header = Ui.Grid(listColumns, "*");
                bool withTags = IsSingle && PaneWidth >= 800 && !detailsShown;
                var names = new List<string> { "名称" };
                if (withTags) names.Add("标签");
                if (withDrive) names.Add("所在网盘");
                names.Add("大小");
                if (withTime) names.Add(page == "最近文件" || page == "本盘最近" ? "最近打开" : "修改时间");
                // Headers are placed by index, so the order of `names` must match the order in
                // which each row fills its columns further down.
                for (int column = 0; column < names.Count; column++) Ui.Put(header, Ui.Text(names[column], 11.5, "Muted"), column);
                body.Children.Add(Ui.Pad(Ui.Box(header, "Soft", null, 0, 0), 12, 0));
            }

            // Rows stretch to the list's width and tiles wrap to it, so nothing scrolls sideways.
            ListBox list = new ListBox { SelectionMode = SelectionMode.Extended, HorizontalContentAlignment = HorizontalAlignment.Stretch, Background = Ui.BrushOf("Card") };
            ScrollViewer.SetHorizontalScrollBarVisibility(list, ScrollBarVisibility.Disabled);
            Ui.Name(list, "文件列表");
            // The SelectionChanged handler compares against this field to ignore events from lists
            // left over from earlier builds.
            fileList = list;
            if (tiles)
            {
                list.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
                // With a WrapPanel, content scrolling is switched off so the ScrollViewer scrolls
                // by pixels rather than by item.
                ScrollViewer.SetCanContentScroll(list, false);
            }
            List<Entry> entries = Entries().ToList();
            // Clamps the page index to the last page. With 45 entries and PageSize 20, the last
            // index is (44)/20 = 2, so 5 becomes 2. With no entries, (-1)/20 truncates to 0.
            filePageIndex = Math.Max(0, Math.Min(filePageIndex, (entries.Count - 1) / Pref.PageSize));
            var visible = entries.Skip(filePageIndex * Pref.PageSize).Take(Pref.PageSize).ToList();
            // Selections not on the current page are dropped. `selected` falls back to the first
            // remaining entry, or null.
            selection.RemoveAll(file => !visible.Contains(file));
            if (!selection.Contains(selected)) selected = selection.FirstOrDefault();
            foreach (Entry file in visible)
            {
                FrameworkElement content;
                if (tiles)
                {
                    StackPanel tile = Ui.Stack();
                    // Entries without a parent are drive roots and are drawn as an account badge
                    // in the drive's hue.
                    var thumb = file.Parent == null ? Art.Account(file.Drive.Hue, 43) : Art.File(file, 43); thumb.HorizontalAlignment = HorizontalAlignment.Center;
                    // These named samples get an image preview in single mode. "guide" uses
                    // guide-1.png and the other two use tide.png.
                    if (IsSingle && (file.Sample == "tide.png" || file.Sample == "guide" || file.Sample == "shore.mp4"))
                    {
                        var preview = new Image { Source = SampleImage(file.Sample == "guide" ? "guide-1.png" : "tide.png"), Width = 116, Height = 48, Stretch = Stretch.UniformToFill };
                        tile.Children.Add(Ui.Gap(preview, 0, 4, 0, 0));
                    }
                    else if (Pref.VideoThumbnails && (file.Extension == "MP4" || file.Extension == "MOV")) tile.Children.Add(Ui.Gap(MediaCover("Violet", file.Name, 43), 0, 6, 0, 0));
                    else tile.Children.Add(Ui.Gap(thumb, 0, 6, 0, 0));
                    var nm = Ui.Text(file.Name, 12.5, "Text", true); nm.TextAlignment = TextAlignment.Center; tile.Children.Add(Ui.Gap(nm, 0, 5, 0, 0));
                    // Folders show their child count; files show their Size text.
                    var sz = Ui.Text(file.IsFolder ? file.Children.Count + " 个项目" : file.Size, 11.5, "Muted"); sz.TextAlignment = TextAlignment.Center; tile.Children.Add(sz);
                    tile.Width = 133; tile.Height = 98; content = tile;
                }
                else
                {
                    Grid row = Ui.Grid(listColumns, "*");
                    row.Height = compactRows ? 34 : 44;
                    Grid nameCell = Ui.Grid("Auto,*", "*");
                    var thumb = file.Parent == null ? Art.Account(file.Drive.Hue, 27) : Art.File(file, 27); Ui.Put(nameCell, thumb, 0);
                    Grid textCell = Ui.Grid("*,Auto", "*");
                    var nm = Ui.Text(file.Name, 13);
                    Ui.Put(textCell, nm, 0);
                    if (IsSingle && file.Starred) Ui.Put(textCell, Ui.Gap(Ui.Glyph("star", 13, "Gold"), 5, 0, 11, 0), 1);
                    Ui.Put(nameCell, Ui.Gap(textCell, 9, 0, 7, 0), 1);
                    Ui.Put(row, nameCell, 0);
                    int column = 1;
                    // Only the first tag is shown. The column index advances even without a tag,
                    // so the size and time cells stay under their headers.
                    if (IsSingle && PaneWidth >= 800 && !detailsShown)
                    {
                        if (file.Tags.Count > 0)
                        {
                            var tag = Ui.Badge(file.Tags[0], TagHue(file.Tags[0])); tag.HorizontalAlignment = HorizontalAlignment.Left;
                            Ui.Put(row, tag, column);
                        }
                        column++;
                    }
                    if (withDrive) Ui.Put(row, Ui.Text(file.Drive.Name, 12, "Muted"), column++);
                    Ui.Put(row, Ui.Text(file.Size, 12, "Muted"), column++);
                    if (withTime) Ui.Put(row, Ui.Text(When(page == "最近文件" || page == "本盘最近" ? file.Opened.Value : file.Modified), 12, "Muted"), column);
                    content = row;
                }
                // Tag carries the Entry so the SelectionChanged handler can map items back to
                // entries.
                var item = new ListBoxItem { Content = content, Tag = file, ToolTip = file.Path, IsSelected = selection.Contains(file) };
                Ui.Name(item, file.Name + "，" + file.Kind);
                item.MouseDoubleClick += delegate (object sender, MouseButtonEventArgs e)
                {
                    if (e.ChangedButton == MouseButton.Left) { OpenEntry(file); e.Handled = true; }
                };
                // A right-click on an unselected item replaces the selection with that item before
                // its context menu opens; a right-click inside a multi-selection keeps it.
                item.PreviewMouseRightButtonDown += delegate
                {
                    if (!item.IsSelected) { list.SelectedItems.Clear(); item.IsSelected = true; }
                    item.Focus();
                };
                item.ContextMenu = FileMenu(file);
                list.Items.Add(item);
            }
            if (visible.Count == 0)
            {
                // The empty state depends on the mode and page. The new-folder button is offered
                // only when a current folder exists.
                FrameworkElement empty = IsSingle ? SingleEmpty() : page == "搜索结果" ? Ui.Empty("search", "没有找到匹配的项目", "试试文件名的一部分，或更换关键词。") :
                    page == "最近文件" && !Pref.RecentEnabled ? Ui.Empty("recent", "最近文件记录已关闭", "在界面设置中启用记录后，可以在这里回到打开过的文件。", Ui.ActionButton("打开界面设置", delegate { OpenSettings("界面与媒体"); }, "settings", "surface")) :
                    page == "最近文件" ? Ui.Empty("recent", "还没有最近文件", "打开文件后会显示在这里。") :
                    Ui.Empty("folder", "文件夹为空", "新建文件夹或选择文件加入上传队列。", folder != null ? Ui.ActionButton("新建文件夹", NewFolder, "plus", "surface") : null);
                empty.VerticalAlignment = VerticalAlignment.Center;
                Ui.Put(body, empty, 0, 1);
            }
            else Ui.Put(body, list, 0, 1);
            // Attached after the items (some already IsSelected) are added, so building the list
            // does not rewrite the selection through this handler.
            list.SelectionChanged += delegate
            {
                if (list != fileList) return;
                selection.Clear();
                selection.AddRange(list.SelectedItems.Cast<ListBoxItem>().Select(item => (Entry)item.Tag));
                // Keeps the focused entry if it is still selected; otherwise the first selected
                // entry, or null.
                selected = selection.Contains(selected) ? selected : selection.FirstOrDefault();
                UpdateFileActions();
                UpdateDetails();
            };
            Border table = Ui.Box(body, "Card", "Line", 0, 8);
            Ui.Put(fileBody, table, fileColumn);
            // Recreated on every build; UpdateDetails fills its Content.
            detailHost = new ContentControl { VerticalContentAlignment = VerticalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch };
            if (detailsShown)
            {
                if (narrow)
                {
                    // When narrow, the details pane sits right-aligned over the list's own column
                    // at 232 pixels.
                    detailHost.Width = 232; detailHost.HorizontalAlignment = HorizontalAlignment.Right;
                    Ui.Put(fileBody, detailHost, fileColumn);
                }
                else Ui.Put(fileBody, Ui.Gap(detailHost, 9, 0, 0, 0), fileColumn + 1);
            }
            // Runs after the selection was pruned above, so both reflect only entries on the
            // visible page.
            UpdateFileActions();
            UpdateDetails();
        }

        /// <summary>
        /// Returns a boxed tree with one root per drive. Each level lists only folder children,
        /// built recursively through `make`.
        /// </summary>
        FrameworkElement DirectoryTree()
        {
            Grid table = Ui.Grid("*", "36,*");
            Ui.Put(table, Ui.Gap(Ui.Text("目录", 13, "Muted", true), 10, 0, 0, 0), 0);
            var tree = new TreeView { Background = Ui.BrushOf("Card"), Foreground = Ui.BrushOf("Text"), BorderThickness = new Thickness(0), Padding = new Thickness(3) };
            Ui.Name(tree, "目录树");
            // Declared before assignment so the delegate can call itself for child folders.
            Func<Entry, TreeViewItem> make = null;
            make = delegate (Entry dir)
            {
                bool account = dir.Parent == null;
                StackPanel header = Ui.Row(account ? Art.Account(dir.Drive.Hue, 17) : Ui.Glyph("folder", 14, "Muted"), Ui.Gap(Ui.Text(dir.Name, 12), 4, 0, 0, 0));
                // A node is expanded when Contains reports the current folder, and selected when
                // it is that folder.
                var item = new TreeViewItem { Header = header, Tag = dir, Foreground = Ui.BrushOf("Text"), IsExpanded = folder != null && dir.Contains(folder), IsSelected = dir == folder };
                Ui.Name(item, dir.Path);
                foreach (Entry child in dir.Children.Where(file => file.IsFolder)) item.Items.Add(make(child));
                return item;
            };
            foreach (Drive drive in data.Drives) tree.Items.Add(make(drive.Root));
            tree.SelectedItemChanged += delegate (object sender, RoutedPropertyChangedEventArgs<object> e)
            {
                Entry dir = (e.NewValue as TreeViewItem)?.Tag as Entry;
                // Ignores selection of the folder already shown, such as the node preselected when
                // the tree is built.
                if (dir != null && dir != folder) Navigate("文件浏览", dir, "");
            };
            Ui.Put(table, tree, 0, 1);
            return Ui.Box(table, "Card", "Line", 0, 8);
        }

        /// <summary>
        /// Single mode uses its own menu. Otherwise "open" and "properties" are always present, and
        /// the copy, move, download and rename items are added only for non-root entries.
        /// </summary>
        ContextMenu FileMenu(Entry file)
        {
            if (IsSingle) return SingleFileMenu(file);
            var menu = new ContextMenu();
            Action<string, Action> add = delegate (string text, Action handler)
            {
                var item = new MenuItem { Header = text };
                item.Click += delegate { handler(); };
                menu.Items.Add(item);
            };
            add("打开", delegate { OpenEntry(file); });
            // TransferFiles and DownloadFiles take no entry argument, unlike Rename.
            if (file.Parent != null) { add("复制到…", delegate { TransferFiles(false); }); add("移动到…", delegate { TransferFiles(true); }); add("下载", DownloadFiles); add("重命名", delegate { Rename(file); }); }
            // Makes this entry the only selection and turns the details pane on before rebuilding.
            add("查看属性", delegate { selected = file; selection.Clear(); selection.Add(file); detailsShown = true; Refresh(true); });
            return menu;
        }

        /// <summary>
        /// Returns early when selectionBar does not exist yet. With a selection it offers clear,
        /// open, transfer and rename actions; without one it offers drive, upload, folder and sort
        /// actions depending on the page.
        /// </summary>
        void UpdateFileActions()
        {
            if (selectionBar == null) return;
            if (IsSingle) { selectionBar.Content = SingleActions(); return; }
            var actions = new WrapPanel { VerticalAlignment = VerticalAlignment.Center };
            // Copy, move and download require every selected entry to have a parent, so a selected
            // drive root hides them.
            bool canMove = selection.Count > 0 && selection.All(x => x.Parent != null);
            if (selection.Count > 0)
            {
                // Clears the ListBox, the shared list and `selected` before rebuilding.
                actions.Children.Add(Ui.ActionButton("取消选择", delegate { fileList.SelectedItems.Clear(); selection.Clear(); selected = null; Refresh(true); }, "close", "plain"));
                if (selection.Count == 1) actions.Children.Add(Ui.ActionButton("打开", delegate { OpenEntry(selection[0]); }, "folder", "surface"));
                if (canMove)
                {
                    actions.Children.Add(Ui.ActionButton("复制到", delegate { TransferFiles(false); }, "copy", "surface"));
                    actions.Children.Add(Ui.ActionButton("移动到", delegate { TransferFiles(true); }, "move", "plain"));
                    actions.Children.Add(Ui.ActionButton("下载", DownloadFiles, "download", "plain"));
                    if (selection.Count == 1) actions.Children.Add(Ui.ActionButton("重命名", delegate { Rename(selection[0]); }, "rename", "plain"));
                }
                actions.Children.Add(Ui.Gap(Ui.Text("已选 " + selection.Count + " 项", 11.5, "Muted"), 6, 0, 0, 0));
            }
            else
            {
                if (page == "文件浏览")
                {
                    if (folder == null) actions.Children.Add(Ui.ActionButton("连接网盘", ConnectDrive, "plus", "primary"));
                    else { actions.Children.Add(Ui.ActionButton("上传文件", UploadFiles, "upload", "primary")); actions.Children.Add(Ui.ActionButton("新建文件夹", NewFolder, "plus", "surface")); }
                }
                if (page != "最近文件")
                {
                    Button sortButton = null;
                    // `sortButton` is assigned after declaration so the click handler can pass the
                    // button itself as the menu anchor.
                    sortButton = Ui.ActionButton("排序", delegate { OpenSortMenu(sortButton); }, "sort", "plain");
                    actions.Children.Add(sortButton);
                }
            }
            selectionBar.Content = actions;
        }
        /// <summary>
        /// Builds a fresh menu each time. Check marks mirror `sort` and `descending`, and clicking
        /// one sets that field and rebuilds.
        /// </summary>
        void OpenSortMenu(Button anchor)
        {
            var menu = new ContextMenu { PlacementTarget = anchor, Placement = PlacementMode.Bottom };
            foreach (string column in new[] { "名称", "大小", "修改时间" })
            {
                var item = new MenuItem { Header = column, IsCheckable = true, IsChecked = sort == column };
                item.Click += delegate { sort = column; Refresh(true); }; menu.Items.Add(item);
            }
            menu.Items.Add(new Separator());
            foreach (bool desc in new[] { false, true })
            {
                var item = new MenuItem { Header = desc ? "降序" : "升序", IsCheckable = true, IsChecked = descending == desc };
                item.Click += delegate { descending = desc; Refresh(true); }; menu.Items.Add(item);
            }
            menu.IsOpen = true;
        }

        /// <summary>
        /// Does nothing unless the details pane is on and detailHost exists. It shows a
        /// multi-selection summary, an empty prompt, or the properties of one entry.
        /// </summary>
        void UpdateDetails()
        {
            if (!detailsShown || detailHost == null) return;
            StackPanel details = Ui.Stack();
            Grid head = Ui.Grid("*", "Auto,*");
            Ui.Put(head, Ui.Heading("属性", Ui.IconButton("关闭属性", "close", delegate { detailsShown = false; Refresh(true); }, "Muted"), 15), 0);
            // With nothing selected, the properties describe the current folder.
            Entry file = selected ?? folder;
            if (selection.Count > 1)
            {
                details.Children.Add(Ui.Gap(Ui.Text("已选择 " + selection.Count + " 个项目", 17, "Text", true), 0, 16, 0, 0));
                // Adds the BytesMB of each selected entry and formats the total through
                // Entry.FormatSize.
                details.Children.Add(Ui.Gap(Ui.Text("合计 " + Entry.FormatSize(selection.Sum(x => x.BytesMB)), 13, "Muted"), 0, 8, 0, 0));
            }
            else if (file == null) details.Children.Add(Ui.Empty("info", "选择一个项目", "选择文件或文件夹可查看属性。"));
            else
            {
                var image = file.Parent == null ? Art.Account(file.Drive.Hue, 62) : Art.File(file, 64);
                Border preview = Ui.Box(image, "Soft", null, 0, 6); preview.Height = 103; details.Children.Add(Ui.Gap(preview, 0, 8, 0, 12));
                var name = Ui.Text(file.Name, 16, "Text", true); name.TextWrapping = TextWrapping.Wrap;
                details.Children.Add(name);
                details.Children.Add(Ui.Gap(Ui.Text(file.Parent == null ? "网盘" : file.Kind, 12, "Muted"), 0, 3, 0, 12));
                details.Children.Add(Ui.Rule());
                // Label and value pairs. Location is "所有网盘" for drive roots, and folders show a
                // child count instead of a size.
                foreach (string[] item in new[] { new[] { "所在网盘", file.Drive.Name }, new[] { "位置", file.Parent?.Path ?? "所有网盘" }, new[] { file.IsFolder ? "包含项目" : "文件大小", file.IsFolder ? file.Children.Count + " 项" : file.Size }, new[] { "修改时间", file.Modified.ToString("yyyy-MM-dd HH:mm") } })
                {
                    details.Children.Add(Ui.Gap(Ui.Text(item[0], 11.5, "Muted"), 0, 11, 0, 0));
                    var value = Ui.Text(item[1], 13, "Text"); value.TextWrapping = TextWrapping.Wrap;
                    details.Children.Add(Ui.Gap(value, 0, 1, 0, 0));
                }
            }
            // Exactly one entry is selected here. Because `selected` is kept inside `selection`,
            // `file` is that entry.
            if (IsSingle && selection.Count == 1)
            {
                details.Children.Add(Ui.Gap(Ui.Text("标签与备注", 12, "Muted"), 0, 12, 0, 0));
                // DefaultIfEmpty makes an untagged entry read "无标签"; the note is appended only
                // when non-empty.
                details.Children.Add(Hint(string.Join("、", file.Tags.DefaultIfEmpty("无标签")) + (file.Note.Length > 0 ? "  ·  " + file.Note : "")));
                details.Children.Add(Ui.Gap(Ui.ActionButton("编辑备注", delegate { EditNote(file); }, "rename", "surface"), 0, 9, 0, 0));
            }
            Ui.Put(head, Ui.Scroll(details), 0, 1);
            detailHost.Content = Ui.Box(head, "Card", "Line", 13, 8);
        }
        /// <summary>
        /// Folders navigate: to "我的文件" in single mode or for drive roots, otherwise to "文件浏览".
        /// Files are recorded as opened, then previewed in single mode or revealed in their folder.
        /// </summary>
        void OpenEntry(Entry file)
        {
            if (file == null) return;
            if (file.IsFolder) { Navigate(IsSingle || file.Parent == null ? "我的文件" : "文件浏览", file, ""); return; }
            data.RecordOpen(file);
            if (IsSingle) { PreviewEntry(file); return; }
            Reveal(file);
        }
        /// <summary>
        /// Opens the parent folder with details shown, pages to the entry, selects it and scrolls
        /// it into view in the rebuilt list.
        /// </summary>
        void Reveal(Entry file)
        {
            detailsShown = true;
            Navigate("文件浏览", file.Parent, "");
            // Max applies before the division. An entry at index 47 with PageSize 20 lands on page
            // 2; a missing entry (index -1) lands on page 0.
            filePageIndex = Math.Max(0, Entries().ToList().IndexOf(file)) / Pref.PageSize;
            selected = file; selection.Clear(); selection.Add(file); Refresh(true);
            var item = fileList?.Items.Cast<ListBoxItem>().FirstOrDefault(i => i.Tag == file);
            if (item != null) fileList.ScrollIntoView(item);
        }

        /// <summary>
        /// Returns an error message for the form, or null when the name is acceptable.
        /// </summary>
        static string InvalidName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "请输入名称。";
            // Rejects "." and "..", any trailing period, and any character from
            // Path.GetInvalidFileNameChars.
            if (name == "." || name == ".." || name.EndsWith(".") || name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0) return "名称含有不可用的字符，或以句点结尾。";
            return null;
        }
        /// <summary>
        /// Does nothing without a current folder. The form's first delegate validates the trimmed
        /// name and returns an error string, or creates and selects the folder and returns null;
        /// the second refreshes and notifies.
        /// </summary>
        void NewFolder()
        {
            Entry parent = folder; if (parent == null) return;
            TextBox input = Input("文件夹名称", "");
            ShowForm("新建文件夹", "新建", Ui.Stack(Field("文件夹名称", input), FieldText("位置", parent.Path)), delegate
            {
                string name = input.Text.Trim(); string error = InvalidName(name); if (error != null) return error;
                if (parent.Has(name)) return "此位置已有同名项目。";
                Entry created = parent.Add(name, true, 0); selection.Clear(); selection.Add(created); selected = created;
                data.Log("新建文件夹 · " + created.Path, Severity.Info, "工作区");
                return null;
            }, delegate { Refresh(true); Notify("已新建文件夹"); });
        }
        void Rename(Entry file)
        {
            // Drive roots have no parent and cannot be renamed.
            if (file?.Parent == null) return;
            TextBox input = Input("新名称", file.Name); input.SelectAll();
            ShowForm("重命名", "保存", Ui.Stack(Field("新名称", input), FieldText("位置", file.Parent.Path)), delegate
            {
                string name = input.Text.Trim(); string error = InvalidName(name); if (error != null) return error;
                // Unlike NewFolder, the duplicate check also passes the entry being renamed.
                if (file.Parent.Has(name, file)) return "此位置已有同名项目。";
                // A rename also stamps the modification time.
                file.Name = name; file.Modified = DateTime.Now;
                data.Log("重命名 · " + file.Path, Severity.Info, "工作区");
                return null;
            }, delegate { Refresh(true); Notify("已保存名称"); });
        }
    }
}
