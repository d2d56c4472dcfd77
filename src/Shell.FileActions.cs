/*
 * Part of the Shell window that turns the current file selection into queued transfers, tag, note
 * and rename edits, recycle-bin actions and a drive settings page. Most actions build a form
 * through ShowForm and pass it a callback that returns a message string to refuse or null to
 * accept, then a second callback that navigates or notifies. Move, copy and upload jobs go through
 * data.Enqueue with a callback that rechecks the source and target before changing the tree, since
 * folders can change after a job is queued. The methods share the window's selection, folder,
 * data, recentDestinations, taskFilter and taskKind. The small helpers at the end build the
 * inputs, pickers and labelled fields that these forms use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Microsoft.Win32;

namespace dramelio
{
    internal sealed partial class Shell : Window
    {
        #region 常规网盘操作

        /// <summary>
        /// Moves or copies the selected entries into one folder the user picks. Each item becomes
        /// its own queued job.
        /// </summary>
        private void TransferFiles(bool move)
        {
            // Entries without a parent are roots and are never transferred.
            List<Entry> items = selection.Where(f => f.Parent != null).ToList();
            if (items.Count == 0) return;
            // Drops any item that lies inside another selected item, so selecting folder A and A's
            // child b transfers only A.
            items = items.Where(f => !items.Any(p => p != f && p.Contains(f))).ToList();
            // A folder is offered only if it is not inside any selected item and is not already
            // the parent of one.
            List<Entry> targets = data.Folders.Where(x => items.All(f => !f.Contains(x) && f.Parent != x)).ToList();
            if (targets.Count == 0) { Notify("没有可用的目标文件夹"); return; }
            ComboBox pick = Pick("目标文件夹", targets, d => d.Path);
            string name = move ? "移动" : "复制";
            ShowForm(name + "到", "加入传输队列", Ui.Stack(
                FieldText("已选择", items.Count == 1 ? items[0].Name : items.Count + " 个项目"),
                FieldText("来源", string.Join("、", items.Select(i => i.Parent.Path).Distinct())),
                DestinationField("目标文件夹", pick),
                Hint("任务完成后，项目会出现在目标目录。")), () =>
            {
                // Names must be unique among the items, ignoring case, and must not already exist
                // in the target. So "a.txt" and "A.TXT" taken from two folders are refused
                // together.
                Entry dest = Picked<Entry>(pick);
                if (items.Select(x => x.Name).Distinct(StringComparer.OrdinalIgnoreCase).Count() != items.Count ||
                    items.Any(f => dest.Has(f.Name))) return "目标位置将出现同名项目，请选择其他目录。";
                foreach (Entry file in items)
                {
                    // The parent and both drives are captured now so the job's callback can tell
                    // whether anything changed before it runs.
                    Entry origin = file.Parent;
                    Drive originDrive = origin.Drive, targetDrive = dest.Drive;
                    data.Enqueue(file.Name, name, origin.Path, dest.Path, file.BytesMB, 12, 0, "进行中",
                        () =>
                        {
                            // Any change to the source, the target, their drives or the item's
                            // parent aborts the job with a message and leaves the tree untouched.
                            // The check also refuses a target that now sits inside the item.
                            if (!origin.Children.Contains(file) || !data.Folders.Contains(origin) ||
                                !data.Folders.Contains(dest) || origin.Drive != originDrive || dest.Drive != targetDrive ||
                                file.Parent != origin || file.Contains(dest) || dest.Has(file.Name)) return "源或目标目录发生变化，请重新选择位置。";
                            // A move relinks the same Entry object: it is taken out of the old
                            // parent's children, reparented, then added to the target. A copy
                            // leaves the original in place.
                            if (move) { origin.Children.Remove(file); file.Parent = dest; dest.Children.Add(file); }
                            else file.CopyInto(dest);
                            return null;
                        });
                }
                data.Log(name + "任务已加入队列 · " + items.Count + " 项", Severity.Info, "传输");
                return null;
            }, () =>
            {
                // Resetting both task filters makes sure the new jobs are visible when the queue
                // page opens.
                taskFilter = "全部"; taskKind = "所有类型";
                Navigate("传输队列", null, "", true); Notify("已加入" + name + "队列");
            }, false);
        }

        /// <summary>
        /// Queues a download for every non-root selected entry straight away. There is no form, and
        /// the job has no callback, so the file tree never changes.
        /// </summary>
        private void DownloadFiles()
        {
            Entry[] items = selection.Where(f => f.Parent != null).ToArray();
            if (items.Length == 0) return;
            foreach (Entry file in items)
                data.Enqueue(file.Name, "下载", file.Parent.Path, "本机 · 演示下载", file.BytesMB, 8, 0, "进行中");
            data.Log("下载任务已加入队列 · " + items.Length + " 项", Severity.Info, "传输");
            // IsSingle chooses between the single-drive transfer page and the shared queue.
            taskFilter = "全部"; taskKind = "所有类型"; Navigate(IsSingle ? "本盘传输" : "传输队列", null, "", true);
            Notify("已加入演示下载队列");
        }

        /// <summary>
        /// Uploads local files into the open folder. The files are filtered by the admin ignore
        /// list and checked for name clashes and for the drive budget before anything is queued.
        /// </summary>
        private void UploadFiles()
        {
            Entry dest = folder;
            // With no folder open there is no target, so nothing happens.
            if (dest == null) return;
            OpenFileDialog dialog = new OpenFileDialog { Title = "选择演示上传的文件", Multiselect = true };
            if (dialog.ShowDialog(this) != true) return;
            List<FileInfo> selected = dialog.FileNames.Select(f => new FileInfo(f)).ToList();
            // Turns the admin ignore setting into extensions. For example, "tmp, .log" splits on
            // the comma and space into "tmp" and ".log", and each is trimmed, stripped of a
            // leading dot and given one back: ".tmp" and ".log".
            List<string> ignored = Admin.Ignored.Split(new[] { ',', '，', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => "." + x.Trim().TrimStart('.')).ToList();
            // RemoveAll returns how many files were dropped, and that count is shown in the final
            // notice.
            int skipped = selected.RemoveAll(f => ignored.Contains(f.Extension, StringComparer.OrdinalIgnoreCase));
            if (selected.Count == 0) { Notify("所选文件均符合忽略规则"); return; }
            // Refuses the whole batch if any name already exists in the target, or if two chosen
            // files share a name ignoring case.
            if (selected.Any(f => dest.Has(f.Name)) || selected.Select(f => f.Name).Distinct(StringComparer.OrdinalIgnoreCase).Count() != selected.Count)
            { Notify("目标已有同名项目，或所选文件重名"); return; }
            try
            {
                // Reading FileInfo.Length goes to the file system, so it sits inside the try.
                // Sizes are decimal megabytes: 2,500,000 bytes gives 2.5.
                var files = selected.Select(f => new { f.Name, MB = f.Length / 1_000_000.0 }).ToArray();
                var targetDrive = dest.Drive;
                // UploadBudget returns a warning or null. On a warning nothing is queued.
                string warning = UploadBudget(dest.Drive, files.Sum(f => f.MB));
                if (warning != null) { Notify(warning); return; }
                foreach (var f in files.ToArray())
                    data.Enqueue(f.Name, "上传", "本机", dest.Path, f.MB, 6, 0, "进行中", () =>
                    {
                        // The target must still be listed, still be on the same drive and still
                        // lack the name. Only then is the entry added.
                        if (!data.Folders.Contains(dest) || dest.Drive != targetDrive || dest.Has(f.Name)) return "目标位置可能变化，请检查文件列表。";
                        dest.Add(f.Name, false, f.MB); return null;
                    });
            }
            catch (IOException) { Notify("无法读取所选文件的信息，请重新选择"); return; }
            catch (UnauthorizedAccessException) { Notify("无法访问所选文件的信息"); return; }
            // The count here is taken after ignored files were removed.
            data.Log("上传任务已加入队列 · " + selected.Count + " 项", Severity.Info, "传输");
            taskFilter = "全部"; taskKind = "所有类型"; Navigate(IsSingle ? "本盘传输" : "传输队列", null, "", true);
            Notify("已加入演示上传队列" + (skipped > 0 ? "，已按规则跳过 " + skipped + " 项" : ""));
        }

        /// <summary>
        /// Lays out a target picker with a browse button beside it. Browsing is limited to the
        /// picker's own entries, and the chosen folder is written back into the picker.
        /// </summary>
        private FrameworkElement DestinationField(string label, ComboBox pick)
        {
            Grid grid = Ui.Grid("*,Auto", "*");
            Ui.Put(grid, pick, 0, 0);
            Ui.Put(grid, Ui.Gap(Ui.ActionButton("浏览目录", () =>
            {
                List<Entry> allowed = pick.Items.Cast<ComboBoxItem>().Select(i => (Entry)i.Tag).ToList();
                // The folder that comes back is matched by reference against the picker's item
                // tags.
                SelectDirectory(allowed, Picked<Entry>(pick), selectedDir =>
                    pick.SelectedItem = pick.Items.Cast<ComboBoxItem>().First(i => i.Tag == selectedDir));
            }, "folder", "surface"), 7, 0, 0, 0), 1, 0);
            return Field(label, grid);
        }

        /// <summary>
        /// Shows a folder chooser limited to the allowed entries. On confirm it records the choice
        /// in recentDestinations and passes it to apply.
        /// </summary>
        private void SelectDirectory(List<Entry> allowed, Entry initial, Action<Entry> apply)
        {
            var breadcrumb = Ui.Text("", 13, "Text", true);
            TextBox searchBox = Input("查找目录", "");
            ListBox list = new ListBox { Height = 204 };
            Ui.Name(list, "候选目录");
            ComboBox filters = Pick("目录来源", new[] { "目录层级", "最近使用", "我的星标" }, x => x);
            // place is the level whose child folders are listed, and chosen is the highlighted
            // folder. A null initial value lists the allowed root folders.
            Entry place = initial, chosen = initial;
            var hint = Ui.Text("", 12, "Accent");
            Action refresh = () =>
            {
                string text = searchBox.Text.Trim();
                breadcrumb.Text = place == null ? "全部离线文件" : place.Path;
                list.Items.Clear();
                string source = Picked<string>(filters);
                // Starred and recent sources are both still limited to the allowed entries.
                var directories = source == "我的星标" ? allowed.Where(x => x.Starred) : source == "最近使用" ? recentDestinations.Where(allowed.Contains) : allowed;
                // Only direct children of place are listed, except that 最近使用 lists every recent
                // folder. The up button walks to parents and stops at a root.
                foreach (var x in directories.Where(x => (source == "最近使用" || x.Parent == place) && HasText(x.Name, text)))
                    list.Items.Add(new ListBoxItem { Content = x.Name + "  ·  " + x.Children.Count + " 个项目", Tag = x });
                // The placeholder has no Tag, so the selection handlers ignore it and confirming
                // with it is refused.
                if (list.Items.Count == 0) list.Items.Add(new ListBoxItem { Content = "没有匹配的目录" });
                // Selecting the first row raises SelectionChanged, which updates chosen.
                list.SelectedIndex = 0;
            };
            list.SelectionChanged += (_, __) =>
            {
                if (list.SelectedItem is ListBoxItem item && item.Tag is Entry x)
                {
                    chosen = x;
                    hint.Text = allowed.Contains(x) ? "" : "同一账户的云端目录将在传输前校验";
                }
            };
            // Changing the source moves place to chosen if it is allowed, otherwise to the first
            // allowed root, otherwise to the first allowed entry. This last fallback needs allowed
            // to be non-empty.
            filters.SelectionChanged += (_, __) => { place = allowed.Contains(chosen) ? chosen : allowed.FirstOrDefault(x => x.Parent == null) ?? allowed[0]; chosen = null; refresh(); };
            searchBox.TextChanged += (_, __) => refresh();
            // A double-click opens a listed folder; from 最近使用 it goes back to 目录层级 to list
            // the folder's children.
            list.MouseDoubleClick += (_, __) =>
            {
                if (!(list.SelectedItem is ListBoxItem item && item.Tag is Entry x)) return;
                place = chosen = x;
                // Setting SelectedIndex fires the filters' SelectionChanged handler, which sets
                // place to x and refreshes. That is why refresh is only called directly in the
                // other branch.
                if (Picked<string>(filters) == "最近使用") filters.SelectedIndex = 0; else refresh();
            };
            refresh();
            // Steps place up one level. At a root it stays where it is.
            Button up = Ui.ActionButton("上一级", () => { if (place.Parent != null) { place = place.Parent; refresh(); } }, "up", "surface");
            // On confirm the chosen folder is removed from the recent list and then inserted at
            // its front, so it appears only once, as the most recent.
            ShowForm("选择目标目录", "选择此目录", Ui.Stack(
                Field("查找目录", searchBox), Field("目录来源", filters),
                Ui.Row(up, Ui.Gap(breadcrumb, 8, 0, 0, 0)), Ui.Gap(list, 0, 8, 0, 8), hint),
                () => { chosen = list.SelectedItem is ListBoxItem item ? item.Tag as Entry : null; if (chosen == null) return "请选择一个目标文件夹。"; recentDestinations.Remove(chosen); recentDestinations.Insert(0, chosen); apply(chosen); return null; }, () => { }, false, 570);
        }

        #endregion
        #region 重命名、标签与表单

        /// <summary>
        /// Adds, removes or replaces tags on every selected entry, using comma-separated input.
        /// </summary>
        private void EditTags()
        {
            Entry[] items = selection.ToArray();
            if (items.Length == 0) return;
            ComboBox mode = Pick("修改方式", new[] { "添加", "移除", "替换" }, x => x);
            TextBox input = Input("标签名称", "");
            WrapPanel suggestions = new WrapPanel();
            // Offers up to 12 distinct tags from anywhere on the active drive as clickable
            // suggestions, sorted alphabetically.
            foreach (string tag in ActiveDrive.Root.Descendants().SelectMany(x => x.Tags).Distinct().OrderBy(x => x).Take(12))
            {
                var chip = Ui.Hit("使用标签 " + tag, Ui.Badge(tag, TagHue(tag)), () => input.Text = tag);
                chip.Margin = new Thickness(0, 0, 7, 5);
                suggestions.Children.Add(chip);
            }
            ShowForm("设置标签", "应用标签", Ui.Stack(FieldText("已选择", items.Length + " 个项目"),
                Field("修改方式", mode), Field("标签名称", input), Hint("多个标签用逗号分隔。可点选已有标签。"), Ui.Gap(suggestions, 0, 9, 0, 0)), () =>
            {
                string action = Picked<string>(mode);
                IEnumerable<string> affected = SplitTags(input.Text);
                // The 24-character limit is checked against the entries' existing tags as well as
                // the new ones. So a single long tag already on one entry blocks the whole edit.
                if (items.SelectMany(x => x.Tags).Concat(affected).Any(x => x.Length > 24))
                    return "单个标签不能超过 24 个字符，请缩短后再应用。";
                foreach (Entry file in items)
                {
                    // With empty input this inner loop never runs, so every mode leaves the tags
                    // unchanged, including replace.
                    foreach (string tag in affected)
                    {
                        if (action == "添加") file.Label(tag);
                        else if (action == "移除") file.Unlabel(tag);
                        else file.Tags.Clear();
                    }
                    // Replace clears the tags inside the loop above, once for each tag, then adds
                    // the new set here.
                    if (action == "替换") foreach (string tag in affected) file.Label(tag);
                }
                return null;
            }, () => Done("标签已更新", "标签与备注"));
        }

        /// <summary>
        /// Splits on an ASCII comma, a full-width comma or an enumeration comma, then trims the
        /// parts and removes blanks and exact duplicates. For example, "a, b、a" gives "a" and "b".
        /// The result is lazy and is split again each time it is enumerated.
        /// </summary>
        private static IEnumerable<string> SplitTags(string value)
        {
            return value.Split(new[] { ',', '，', '、' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => t.Trim()).Where(t => t.Length > 0).Distinct();
        }

        private void EditNote(Entry file)
        {
            // The 1000-character limit overrides the larger one set by LinesInput.
            TextBox note = LinesInput("文件备注", file.Note, 88);
            note.MaxLength = 1000;
            ShowForm("编辑备注", "保存备注", Ui.Stack(FieldText("文件", file.Name), Field("文件备注", note)), () =>
            {
                file.Note = note.Text.Trim(); return null;
            }, () => Done("已保存文件备注", "文件"));
        }

        /// <summary>
        /// Makes a multi-line, wrapping text box. It raises Input's 180-character limit to 65536.
        /// </summary>
        private TextBox LinesInput(string label, string value, double height)
        {
            TextBox box = Input(label, value);
            box.MaxLength = 65536;
            box.Height = height; box.AcceptsReturn = true; box.TextWrapping = TextWrapping.Wrap;
            box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto; box.VerticalContentAlignment = VerticalAlignment.Top;
            return box;
        }

        /// <summary>
        /// Renames the selected entries from a pattern with a live preview. All names are validated
        /// first, then all renames are applied together.
        /// </summary>
        private void BatchRename()
        {
            Entry[] items = selection.ToArray();
            if (items.Length == 0) return;
            TextBox pattern = Input("命名规则", "{name}-{n}");
            ListBox preview = new ListBox { Height = 172 };
            Ui.Name(preview, "重命名预览");
            Action refresh = () =>
            {
                preview.Items.Clear();
                // Characters that Windows forbids in file names are caught in the pattern itself,
                // before any result is built.
                if (pattern.Text.IndexOfAny(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }) >= 0)
                { preview.Items.Add("名称包含 Windows 不允许的字符"); return; }
                Regex reset = new Regex(@"\{n:(\d+)\}");
                for (int i = 0; i < items.Length; i++)
                {
                    // {n:W} becomes the sequence number padded to W+1 digits. For example, {n:2}
                    // for the first item uses the format "000" and gives "001". Only the first
                    // nine digits of W are parsed.
                    string result = reset.Replace(pattern.Text, match => (i + 1).ToString(new string('0', int.Parse(match.Groups[1].Value.Substring(0, Math.Min(match.Groups[1].Value.Length, 9))) + 1)));
                    // A plain {n} is two digits: the third item gives "03", and the hundredth
                    // gives "100".
                    string number = (i + 1).ToString("00");
                    // The original extension is appended after the pattern, and folders get none.
                    // If Entry.Stem gives "report" for "report.pdf", then "{name}-{n}" yields
                    // "report-01.pdf".
                    result = result.Replace("{n}", number).Replace("{name}", Entry.Stem(items[i])) + finalExtension(items[i]);
                    bool invalid = result.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !valid(result);
                    bool duplicate = !invalid && taken(items[i], result);
                    preview.Items.Add((invalid ? "名称不能用于 Windows 文件：" : duplicate ? "目标位置已有该名称：" : "") + items[i].Name + "  →  " + result);
                }
            };
            pattern.TextChanged += (_, __) => refresh(); refresh();
            ShowForm("批量重命名", "应用重命名", Ui.Stack(Field("命名规则", pattern),
                Hint("{name} 代表原名称，{n} 代表两位序号。文件扩展名自动保留。"), Ui.Gap(Field("更改预览", preview), 0, 12, 0, 0)), () =>
            {
                // Rebuilds the preview so that it matches the pattern being applied.
                refresh();
                List<Tuple<Entry, string>> changes = new List<Tuple<Entry, string>>();
                Regex reset = new Regex(@"\{n:(\d+)\}");
                for (int i = 0; i < items.Length; i++)
                {
                    // This repeats the preview's name building and must be kept in step with it.
                    string result = reset.Replace(pattern.Text, match => (i + 1).ToString(new string('0', int.Parse(match.Groups[1].Value.Substring(0, Math.Min(match.Groups[1].Value.Length, 9))) + 1)))
                        .Replace("{n}", (i + 1).ToString("00"))
                        .Replace("{name}", Entry.Stem(items[i])) + finalExtension(items[i]);
                    if (result.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !valid(result)) return "重命名结果包含 Windows 不允许的名称。";
                    if (taken(items[i], result)) return "重命名后会与现有项目重名。";
                    changes.Add(Tuple.Create(items[i], result));
                }
                // Results are compared as parent path plus name, ignoring case. Two items in
                // different folders may end up with the same name, but two in one folder may not.
                // A renamed sibling gives up its old name, so swaps pass.
                if (changes.Select(x => x.Item1.Parent.Path + '\\' + x.Item2).Distinct(StringComparer.OrdinalIgnoreCase).Count() != changes.Count ||
                    changes.Any(x => taken(x.Item1, x.Item2))) return "重命名结果将重复。";
                // Renames happen only after every result has passed, so a refused batch renames
                // nothing.
                foreach (var change in changes) change.Item1.Rename(change.Item2);
                return null;
            }, () => Done("已重命名 " + items.Length + " 项", "文件"), false, 580);

            // Refuses blank names, leading or trailing whitespace and a trailing dot. For example,
            // "a." fails.
            bool valid(string name) { return !string.IsNullOrWhiteSpace(name) && name == name.Trim() && !name.EndsWith(".", StringComparison.Ordinal); }
            string finalExtension(Entry file) { return file.IsFolder ? "" : Path.GetExtension(file.Name); }
            // A name clashes only with a sibling outside the batch: a renamed item gives its name up.
            bool taken(Entry file, string name) { return file.Parent.Children.Any(o => !items.Contains(o) && o.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// Moves the selected non-root entries to the recycle bin. Entries that lie inside another
        /// selected entry are dropped first, as in TransferFiles.
        /// </summary>
        private void TrashSelection()
        {
            Entry[] all = selection.Where(f => f.Parent != null).ToArray();
            List<Entry> items = all.Where(f => !all.Any(p => p != f && p.Contains(f))).ToList();
            if (items.Count == 0) return;
            ShowForm("移入回收站", "移入回收站", Ui.Stack(FieldText("所选项目", string.Join("、", items.Take(5).Select(f => f.Name)) + (items.Count > 5 ? " 等" : "")),
                Hint("可从此网盘的回收站还原到原位置。")), () => { foreach (Entry file in items) data.Recycle(file); selection.Clear(); selected = null; return null; }, () => Done("已将 " + items.Count + " 项移入回收站", "文件"));
        }

        /// <summary>
        /// Lists the active drive's removed files whose name or path matches the search text. Each
        /// row can be restored or purged.
        /// </summary>
        private FrameworkElement TrashPage()
        {
            Drive drive = ActiveDrive;
            List<RemovedFile> items = data.Trash.Where(r => r.Drive == drive && (HasText(r.File.Name, query) || HasText(r.Path, query))).ToList();
            StackPanel list = Ui.Stack();
            if (items.Count == 0) list.Children.Add(Ui.Box(Ui.Empty("trash", "回收站是空的", "移入此网盘回收站的文件会出现在这里。"), "Card", "Line", 0, 8));
            else foreach (RemovedFile item in items)
                {
                    StackPanel actions = Ui.Row(Ui.ActionButton("还原", () => { Entry restored = data.Restore(item); Done("已还原到 " + restored.Path, "回收站"); }, "retry", "surface"), Ui.Gap(Ui.ActionButton("彻底删除", () => Purge(new[] { item }), "trash", "plain"), 5, 0, 0, 0));
                    list.Children.Add(Ui.Gap(Ui.Box(ItemRow(item.File.Name, item.Path + "   ·   " + When(item.Deleted), actions), "Card", "Line", 0, 8), 0, 0, 0, 6));
                }
            // The clear button purges only the rows listed. With search text, that means only the
            // matches, and the label changes to say so.
            Button clear = Ui.ActionButton(query.Length == 0 ? "清空回收站" : "删除搜索结果", () => Purge(items), "trash", "surface");
            clear.IsEnabled = items.Count > 0;
            return AdminPage("回收站", clear, Ui.Text(drive.Name + "  /  " + items.Count + " 个已删除项目", 13, "Muted"), list);
        }

        /// <summary>
        /// Permanently removes the given rows from data.Trash after confirmation.
        /// </summary>
        private void Purge(IEnumerable<RemovedFile> rows)
        {
            // Copying first fixes the count shown and lets the loop remove from data.Trash even if
            // rows enumerates it.
            RemovedFile[] items = rows.ToArray();
            ShowForm("彻底删除", "确认删除", Ui.Stack(FieldText("网盘", ActiveDrive.Name), Hint("将从此演示会话永久删除 " + items.Length + " 个回收项目。")),
                () => { foreach (RemovedFile r in items) data.Trash.Remove(r); return null; },
                () => Done("已彻底删除 " + items.Length + " 项", "回收站"));
        }

        /// <summary>
        /// Builds the drive settings page. The cloud download and sharing groups appear only when
        /// the drive has those features.
        /// </summary>
        private FrameworkElement DriveSettings()
        {
            Drive d = ActiveDrive;
            DriveOptions opt = data.Options(d);
            StackPanel page = Ui.Stack(
                Group("网盘账户", ItemRow("服务与空间", d.Provider + "  /  " + d.Role, Ui.Text(d.Name, 13, "Text", true)),
                    ItemRow("网盘权益", d.CloudTasks ? "115 演示账号的服务商权益" : "服务商权益由当前账号提供", Ui.Badge(d.CloudTasks ? "会员示例" : "普通账号", d.CloudTasks ? "Gold" : "Blue"))),
                Group("文件与播放", ItemRow("文件列表密度", "与桌面文件浏览器共用。", Choice("文件密度", new[] { "标准", "紧凑" }, compactRows ? "紧凑" : "标准",
                        name => { compactRows = name == "紧凑"; Done("文件列表密度已更新", "设置"); }, 152)),
                    ItemRow("播放设置", "幻灯片间隔、循环方式与字幕编码。", Edit("播放设置", EditMedia))));
            if (d.CloudTasks)
            {
                // Candidates are this drive's folders, the list that 新建云下载 offers.
                List<Entry> dirs = data.Folders.Where(x => ReferenceEquals(x.Drive, d)).ToList();
                // A saved folder that is not one of this drive's folders falls back to the drive
                // root.
                Entry dest = dirs.Contains(opt.RemoteFolder) ? opt.RemoteFolder : d.Root;
                page.Children.Add(Group("云下载",
                    ItemRow("默认保存目录", dest.Path, Edit("更改目录", () => SelectDirectory(dirs, dest, x => { opt.RemoteFolder = x; data.Log("默认云下载目录已更改", Severity.Info, d.Name); Done("默认目录已更新", "设置"); }))),
                    ItemRow("跳过重复链接", "已有进行中、已暂停或已完成的同链接任务时跳过。", Switch("跳过重复链接", opt.SkipDuplicate,
                        value => { opt.SkipDuplicate = value; Done(value ? "已启用重复链接检查" : "已停用重复链接检查", "设置"); }))));
            }
            if (d.Sharing)
            {
                page.Children.Add(Group("分享", ItemRow("默认有效期", "新建分享时预选的有效期。", Choice("分享有效期", ShareDurations, opt.ShareDays,
                        value => { opt.ShareDays = value; Done("已记住默认有效期", "设置"); }, 152))));
            }
            page.Children.Add(Group("桌面与扩展",
                ItemRow("dramelio 会员", "管理桌面方案、连接和挂载额度。", Ui.ActionButton("会员中心", () => OpenMemberTab(MemberTabs[0]), "crown", "surface")),
                ItemRow("扩展", "已安装 0 个插件。", Ui.ActionButton("查看扩展", () => Navigate("扩展", d.Root), "grid", "surface"))));
            return AdminPage("网盘设置", null, Ui.Text(d.Name + "  /  账户与功能偏好", 13, "Muted"), page);
        }
        /// <summary>
        /// Every input starts with a 180-character limit.
        /// </summary>
        private TextBox Input(string label, string value)
        {
            TextBox box = new TextBox { Text = value, MaxLength = 180 }; Ui.Name(box, label); return box;
        }

        /// <summary>
        /// Builds a picker whose items carry each choice in Tag. It selects the item equal to
        /// first, or the first item if none matches. With reference types and no first given, this
        /// selects item 0.
        /// </summary>
        private ComboBox Pick<T>(string label, IEnumerable<T> choices, Func<T, string> format, T first = default(T))
        {
            ComboBox combo = new ComboBox { MinHeight = 34, HorizontalContentAlignment = HorizontalAlignment.Stretch, MaxDropDownHeight = 260 };
            Ui.Name(combo, label);
            foreach (T choice in choices)
            {
                var item = new ComboBoxItem { Content = format(choice), Tag = choice, ToolTip = format(choice) };
                combo.Items.Add(item); if (EqualityComparer<T>.Default.Equals(choice, first)) combo.SelectedItem = item;
            }
            if (combo.SelectedIndex < 0 && combo.Items.Count > 0) combo.SelectedIndex = 0;
            return combo;
        }

        /// <summary>
        /// Needs a selection: with none, the null cast throws.
        /// </summary>
        private T Picked<T>(ComboBox box) { return (T)((ComboBoxItem)box.SelectedItem).Tag; }
        /// <summary>
        /// Linking the caption through AutomationProperties lets UI Automation clients announce the
        /// field's label.
        /// </summary>
        private FrameworkElement Field(string label, FrameworkElement control)
        {
            TextBlock caption = Ui.Text(label, 12.5, "Text", true);
            AutomationProperties.SetLabeledBy(control, caption);
            return Ui.Gap(Ui.Stack(caption, Ui.Gap(control, 0, 5, 0, 0)), 0, 0, 0, 13);
        }
        /// <summary>
        /// Shows a read-only label and value pair that wraps long values.
        /// </summary>
        private FrameworkElement FieldText(string label, string value)
        {
            TextBlock text = Ui.Text(value, 13, "Text", false); text.TextWrapping = TextWrapping.Wrap;
            return Ui.Gap(Ui.Stack(Ui.Text(label, 12, "Muted", false), Ui.Gap(text, 0, 4, 0, 0)), 0, 0, 0, 13);
        }
        private FrameworkElement Hint(string value) { TextBlock text = Ui.Text(value, 12, "Muted", false); text.TextWrapping = TextWrapping.Wrap; return text; }
        #endregion
    }
}
