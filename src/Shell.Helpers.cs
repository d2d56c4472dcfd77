/*
 * Small nested classes each hold the Shell plus the controls or data one piece of UI needs, so
 * their methods can serve as handlers for menus, combo boxes, timers and navigation. DavPreview
 * works out what a chosen WebDAV identity would see and can log the result. SlidePreview steps
 * through parallel title and hue arrays, and the share, upload, selection and file menu classes
 * build context menus on demand and pass choices to Shell methods. FolderUpload walks a local
 * folder into an Entry tree, checks and queues it, and checks again in Commit, which it hands to
 * the queue as a callback.
 */
using System.Linq;

namespace dramelio {
internal sealed partial class Shell : System.Windows.Window {
  private sealed class DavPreview {
    public Shell shell;
    public System.Windows.Controls.ComboBox identity;
    public System.Windows.Controls.StackPanel result;
    internal void Show() {
      // Any choice other than the two fixed identities maps to DavUsers[SelectedIndex - 2], so the
      // combo must list those two first and then the users in DavUsers order.
      string who = shell.Picked<string>(identity);
      bool allowed;
      Entry root;
      bool readOnly;
      if (who == "账户") {
        // The account identity also needs a signed-in account, not just the access switch.
        allowed = shell.Admin.AccountAccess && shell.Account.SignedIn;
        root = shell.Admin.AccountRoot;
        readOnly = shell.Admin.AccountReadOnly;
      } else if (who == "匿名") {
        allowed = shell.Admin.GuestAccess;
        root = shell.Admin.GuestRoot;
        readOnly = shell.Admin.GuestReadOnly;
      } else {
        DavUser user = shell.Admin.DavUsers[identity.SelectedIndex - 2];
        // Named users are always allowed; only their root and read-only flag vary.
        allowed = true;
        root = user.Root;
        readOnly = user.ReadOnly;
      }
      result.Children.Clear();
      string summary;
      if (!shell.Admin.DavEnabled) {
        summary = "服务已停用";
        result.Children.Add(shell.Hint("启用演示服务后可预览目录。"));
      } else if (!allowed) {
        summary = "访问被拒绝";
        result.Children.Add(shell.Hint("此身份未获访问权限。"));
      } else {
        summary = Shell.AccessRoot(root) + " · " + (readOnly ? "只读" : "读写");
        // A null root stands for the top level, so drive names are listed instead of a folder's
        // children.
        System.Collections.Generic.IEnumerable<string> names = root == null ? shell.data.Drives.Select(d => d.Name) : root.Children.Select(e => e.Name);
        result.Children.Add(shell.FieldText("可见条目", names.Any() ? string.Join("、", names) : "此目录为空。"));
      }
      // Inserted at index 0 after the details, so the bold summary heads the panel in every
      // branch.
      result.Children.Insert(0, Ui.Gap(Ui.Text(summary, 15, "Text", true), 0, 0, 0, 8));
      if (shell.Admin.DavLog) {
        // A stopped service or denied access is logged as Error and a granted preview as Warn, and
        // only when DavLog is on.
        shell.data.Log(who + " · " + summary, !shell.Admin.DavEnabled || !allowed ? Severity.Error : Severity.Warn, "WebDAV");
      }
    }
    internal void IdentityChanged(object s, System.Windows.Controls.SelectionChangedEventArgs e) {
      Show();
    }
  }
  /// <summary>
  /// titles and hues are parallel arrays read at the same index, and timer drives Tick.
  /// </summary>
  private sealed class SlidePreview {
    public System.Windows.Controls.TextBlock title;
    public int index;
    public string[] titles;
    public System.Windows.Controls.ContentControl panel;
    public Shell shell;
    public string[] hues;
    public System.Windows.Threading.DispatcherTimer timer;
    internal void Show() {
      // Shows a 1-based counter, so index 2 of 5 titles reads "3 / 5" before the title.
      title.Text = (index + 1) + " / " + titles.Length + "   " + titles[index];
      panel.Content = shell.MediaCover(hues[index], titles[index], 110);
    }
    internal void Tick(object s, System.EventArgs e) {
      // On the last slide with looping off, the timer stops and the index stays put. Manual
      // advance (Next) always wraps.
      if (index == titles.Length - 1 && !shell.Pref.LoopSlides) {
        timer.Stop();
        return;
      }
      index = (index + 1) % titles.Length;
      Show();
    }
    internal void Next() {
      // With three slides, index 2 advances to 0.
      index = (index + 1) % titles.Length;
      Show();
    }
  }
  private sealed class ShareActions {
    public Share share;
    public Shell shell;
    internal void CopyLink() {
      // The access code is added after " #" only when it is non-empty, whereas CopyPlainLink
      // copies the bare URL.
      shell.CopyDemo(share.Url + (share.Code.Length > 0 ? " #" + share.Code : ""), "分享链接");
    }
    internal void View() {
      shell.ShareDetails(share);
    }
    internal void CopyPlainLink() {
      shell.CopyDemo(share.Url, "链接");
    }
    internal void EditCode() {
      shell.ShareCode(share);
    }
    internal void Renew() {
      shell.RenewShare(share);
    }
    internal void Revoke() {
      shell.RevokeShare(share);
    }
  }
  private sealed class ShareMenu {
    public System.Windows.Controls.Button more;
    public Shell.ShareActions actions;
    internal void Open() {
      // The menu is built again on each click, so its entries follow the share's current revoked
      // state.
      System.Windows.Controls.ContextMenu menu = new System.Windows.Controls.ContextMenu { PlacementTarget = more, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
      // A revoked share offers only the view action.
      Shell.AddMenu(menu, "查看分享", actions.View);
      if (!actions.share.Revoked) {
        Shell.AddMenu(menu, "复制纯链接", actions.CopyPlainLink);
        Shell.AddMenu(menu, "修改访问码", actions.EditCode);
        Shell.AddMenu(menu, "续期", actions.Renew);
        Shell.AddMenu(menu, "撤销分享", actions.Revoke);
      }
      menu.IsOpen = true;
    }
  }
  private sealed class UploadTarget {
    public Entry target;
    public Shell shell;
    public Drive targetDrive;
    internal void Queued() {
      // Single-drive mode has its own transfer page; otherwise the shared queue page opens.
      shell.Navigate(shell.IsSingle ? "本盘传输" : "传输队列", null, "", true);
      shell.Done("已将文件夹加入上传队列", "传输");
    }
  }
  private sealed class FolderUpload {
    public string[] ignored;
    public Entry tree;
    public Shell.UploadTarget destination;
    /// <summary>
    /// Recurses depth-first and creates a folder Entry before its contents, so empty folders are
    /// kept. Reparse points such as symbolic links and junctions are skipped, which also stops link
    /// loops from recursing.
    /// </summary>
    internal void Inventory(System.IO.DirectoryInfo parent, Entry entry) {
      foreach (System.IO.FileSystemInfo item in parent.EnumerateFileSystemInfos()) {
        if ((item.Attributes & System.IO.FileAttributes.ReparsePoint) != 0) {
          continue;
        }
        if (item is System.IO.DirectoryInfo d) {
          Inventory(d, entry.Add(item.Name, true));
        } else if (item is System.IO.FileInfo f && !ignored.Contains(f.Extension, System.StringComparer.OrdinalIgnoreCase)) {
          // Sizes are decimal megabytes, so a 2,500,000-byte file records 2.5.
          entry.Add(f.Name, false, f.Length / 1000000.0);
        }
      }
    }
    internal string Queue() {
      // This checks the same conditions as Commit, but before anything is queued. It returns a
      // message on refusal or null once the job is queued.
      if (destination.target.Has(tree.Name) || !destination.shell.data.Folders.Contains(destination.target)) {
        return "目标位置已变化，请重新选择。";
      }
      // UploadBudget returns a refusal message or null, and is given the current target's drive.
      string refusal = destination.shell.UploadBudget(destination.target.Drive, tree.BytesMB);
      if (refusal != null) {
        return refusal;
      }
      // Commit is passed to the queue; Queue itself does not copy the tree.
      destination.shell.data.Enqueue(tree.Name, "上传", "本机", destination.target.Path, tree.BytesMB, 6, 0, "进行中", Commit);
      return null;
    }
    internal string Commit() {
      // Also requires the target to still be on the drive held in targetDrive, which Queue does
      // not check, and refuses if an item with the same name has appeared.
      if (!destination.shell.data.Folders.Contains(destination.target) || destination.target.Drive != destination.targetDrive || destination.target.Has(tree.Name)) {
        return "目标目录已变化。";
      }
      // Returns null on success, the same convention as Queue.
      tree.CopyInto(destination.target);
      return null;
    }
  }
  private sealed class DriveNav {
    public Shell shell;
    public System.Windows.Controls.Button selector;
    public System.Windows.Controls.StackPanel n;
    public Drive d;
    internal void OpenDriveMenu() {
      shell.DriveMenu(selector);
    }
    internal void NavItem(string dest, string glyph, string name = null) {
      // "我的文件" reopens the last single-drive folder and every other destination opens the drive
      // root; the item is highlighted when it is the current page.
      n.Children.Add(shell.NavItem(name ?? dest, glyph, () => shell.Navigate(dest, dest == "我的文件" ? shell.LastSingleFolder() : d.Root), shell.page == dest));
    }
  }
  private sealed class DriveNavItem {
    public string dest;
    public Shell.DriveNav nav;
    internal void Go() {
      // Uses the same destination rule as DriveNav.NavItem.
      nav.shell.Navigate(dest, dest == "我的文件" ? nav.shell.LastSingleFolder() : nav.d.Root);
    }
  }
  private sealed class SelectionBar {
    public System.Windows.Controls.WrapPanel bar;
    public Shell shell;
    internal void AddButton(string label, System.Action action, string icon, string style = "plain") {
      System.Windows.Controls.Button button = Ui.ActionButton(label, action, icon, style);
      // The right margin spaces the buttons inside the wrap panel.
      button.Margin = new System.Windows.Thickness(0, 1, 4, 1);
      bar.Children.Add(button);
    }
    internal void ClearSelection() {
      shell.fileList.SelectedItems.Clear();
    }
    internal void OpenSelected() {
      shell.OpenEntry(shell.selected);
    }
    internal void CopyTo() {
      shell.TransferFiles(false);
    }
  }
  private sealed class UploadMenu {
    public System.Windows.Controls.Button uploadMenu;
    public Shell.SelectionBar bar;
    internal void Open() {
      System.Windows.Controls.ContextMenu menu = new System.Windows.Controls.ContextMenu { PlacementTarget = uploadMenu, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
      Shell.AddMenu(menu, "上传文件", bar.shell.UploadFiles);
      Shell.AddMenu(menu, "上传文件夹", bar.shell.UploadFolder);
      menu.IsOpen = true;
    }
  }
  private sealed class MoreMenu {
    public System.Windows.Controls.Button more;
    public Shell.SelectionBar bar;
    internal void Open() {
      // SingleFileMenu supplies the menu for the current selection; only its placement is set
      // here.
      System.Windows.Controls.ContextMenu menu = bar.shell.SingleFileMenu(bar.shell.selected);
      menu.PlacementTarget = more;
      menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
      menu.IsOpen = true;
    }
  }
  private sealed class FileMenuActions {
    public System.Windows.Controls.ContextMenu menu;
    public Shell shell;
    public Entry file;
    internal void Build() {
      menu.Items.Clear();
      // With several items selected, the single-item actions (open or preview, pin, note, copy
      // path) are left out and rename becomes batch rename.
      bool many = shell.selection.Count > 1;
      if (!many) {
        Shell.AddMenu(menu, file.IsFolder ? "打开" : "预览", Open);
      }
      Shell.AddMenu(menu, "下载", shell.DownloadFiles);
      // The unstar label shows only when every selected item is starred; an empty selection shows
      // the star label.
      Shell.AddMenu(menu, shell.selection.Count > 0 && shell.selection.All(f => f.Starred) ? "取消星标" : "星标", shell.ToggleStars);
      Shell.AddMenu(menu, "设置标签", shell.EditTags);
      // Share creation appears only when the active drive allows sharing.
      if (shell.ActiveDrive.Sharing) {
        Shell.AddMenu(menu, "创建分享", shell.CreateShare);
      }
      menu.Items.Add(new System.Windows.Controls.Separator());
      Shell.AddMenu(menu, "复制到…", CopyTo);
      Shell.AddMenu(menu, "移动到…", MoveTo);
      Shell.AddMenu(menu, many ? "批量重命名" : "重命名", Rename);
      if (!many) {
        if (file.IsFolder) {
          Shell.AddMenu(menu, file.Pinned ? "移除快捷访问" : "固定到快捷访问", TogglePin);
        }
        Shell.AddMenu(menu, "编辑备注", EditNote);
        Shell.AddMenu(menu, "复制路径", CopyPath);
      }
      Shell.AddMenu(menu, "移入回收站", shell.TrashSelection);
      menu.Items.Add(new System.Windows.Controls.Separator());
      Shell.AddMenu(menu, "查看详情", ShowDetails);
    }
    internal void Open() {
      shell.OpenEntry(file);
    }
    internal void CopyTo() {
      shell.TransferFiles(false);
    }
    internal void MoveTo() {
      shell.TransferFiles(true);
    }
    internal void Rename() {
      // Reads the selection at click time, not at build time.
      if (shell.selection.Count > 1) {
        shell.BatchRename();
        return;
      }
      shell.Rename(file);
    }
    internal void TogglePin() {
      file.Pinned = !file.Pinned;
      shell.Refresh(true);
    }
    internal void EditNote() {
      shell.EditNote(file);
    }
    internal void CopyPath() {
      shell.CopyDemo(file.Path, "路径");
    }
    internal void ShowDetails() {
      // Sets the flag before refreshing, so the refresh can show the details panel.
      shell.detailsShown = true;
      shell.Refresh(true);
    }
    internal void MenuOpened(object s, System.Windows.RoutedEventArgs e) {
      // Opened is a routed event, so events bubbling up from child items are ignored; the menu is
      // rebuilt only when it opens itself, picking up the current selection.
      if (e.OriginalSource == menu) {
        Build();
      }
    }
  }
}
}
