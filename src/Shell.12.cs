namespace dramelio {
internal sealed partial class Shell : System.Windows.Window {
  private sealed class cx {
    public Shell acv;
    public System.Windows.Controls.ComboBox identity;
    public System.Windows.Controls.StackPanel result;
    internal void acw() {
      string who = acv.Picked<string>(identity);
      bool allowed;
      Entry root;
      bool readOnly;
      if (who == "账户") {
        allowed = acv.Admin.AccountAccess && acv.Account.SignedIn;
        root = acv.Admin.AccountRoot;
        readOnly = acv.Admin.AccountReadOnly;
      } else if (who == "匿名") {
        allowed = acv.Admin.GuestAccess;
        root = acv.Admin.GuestRoot;
        readOnly = acv.Admin.GuestReadOnly;
      } else {
        // The first two combo items are the account and guest identities. Item 2 onward maps in
        // order to DavUsers, so the combo order must match that list.
        DavUser user = acv.Admin.DavUsers[identity.SelectedIndex - 2];
        allowed = true;
        root = user.Root;
        readOnly = user.ReadOnly;
      }
      result.Children.Clear();
      string summary;
      if (!acv.Admin.DavEnabled) {
        summary = "服务已停用";
        result.Children.Add(acv.Hint("启用演示服务后可预览目录。"));
      } else if (!allowed) {
        summary = "访问被拒绝";
        result.Children.Add(acv.Hint("此身份未获访问权限。"));
      } else {
        summary = Shell.AccessRoot(root) + " · " + (readOnly ? "只读" : "读写");
        // A null root means the identity sees the drive list itself rather than one folder's
        // children.
        System.Collections.Generic.IEnumerable<string> names = root == null ? System.Linq.Enumerable.Select<Drive, string>(acv.data.Drives, (Drive d) => d.Name) : System.Linq.Enumerable.Select<Entry, string>(root.Children, (Entry e) => e.Name);
        result.Children.Add(acv.FieldText("可见条目", System.Linq.Enumerable.Any(names) ? string.Join("、", names) : "此目录为空。"));
      }
      // The summary is inserted at index 0 after the details, so it heads the panel.
      result.Children.Insert(0, Ui.Gap(Ui.Text(summary, 15, "Text", true), 0, 0, 0, 8));
      if (acv.Admin.DavLog) {
        // Denied or disabled access is logged as Error and a granted one as Warn, but only when
        // DAV logging is on.
        acv.data.Log(who + " · " + summary, !acv.Admin.DavEnabled || !allowed ? Severity.Error : Severity.Warn, "WebDAV");
      }
    }
    internal void acx(object s, System.Windows.Controls.SelectionChangedEventArgs e) {
      acw();
    }
  }
  private sealed class dg {
    public System.Windows.Controls.TextBlock title;
    public int i;
    public string[] titles;
    public System.Windows.Controls.ContentControl panel;
    public Shell adv;
    public string[] hues;
    public System.Windows.Threading.DispatcherTimer timer;
    internal void adw() {
      title.Text = (i + 1).ToString() + " / " + titles.Length.ToString() + "   " + titles[i];
      panel.Content = adv.MediaCover(hues[i], titles[i], 110);
    }
    internal void adx(object s, System.EventArgs e) {
      // On the last slide with looping off, the timer stops and the index stays put. Manual
      // advance (ady) always wraps.
      if (i == titles.Length - 1 && !adv.Pref.LoopSlides) {
        timer.Stop();
        return;
      }
      i = (i + 1) % titles.Length;
      adw();
    }
    internal void ady() {
      i = (i + 1) % titles.Length;
      adw();
    }
  }
  private sealed class dr {
    public Share share;
    public Shell aff;
    public System.Action afg;
    public System.Action afh;
    public System.Action afi;
    public System.Action afj;
    public System.Action afk;
    internal void afl() {
      // " #code" is appended only when an access code exists.
      aff.CopyDemo(share.Url + (share.Code.Length > 0 ? " #" + share.Code : ""), "分享链接");
    }
    internal void afm() {
      aff.ShareDetails(share);
    }
    internal void afn() {
      aff.CopyDemo(share.Url, "链接");
    }
    internal void afo() {
      aff.ShareCode(share);
    }
    internal void afp() {
      aff.RenewShare(share);
    }
    internal void afq() {
      aff.RevokeShare(share);
    }
  }
  private sealed class ds {
    public System.Windows.Controls.Button more;
    public Shell.dr afr;
    internal void afs() {
      System.Windows.Controls.ContextMenu menu = new System.Windows.Controls.ContextMenu { PlacementTarget = more, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
      // Each ?? caches the delegate on first use, so reopening the menu reuses the same instances.
      // A revoked share offers only the view action.
      Shell.AddMenu(menu, "查看分享", afr.afg ?? (afr.afg = afr.afm));
      if (!afr.share.Revoked) {
        Shell.AddMenu(menu, "复制纯链接", afr.afh ?? (afr.afh = afr.afn));
        Shell.AddMenu(menu, "修改访问码", afr.afi ?? (afr.afi = afr.afo));
        Shell.AddMenu(menu, "续期", afr.afj ?? (afr.afj = afr.afp));
        Shell.AddMenu(menu, "撤销分享", afr.afk ?? (afr.afk = afr.afq));
      }
      menu.IsOpen = true;
    }
  }
  private sealed class eo {
    public Entry target;
    public Shell ahz;
    public Drive targetDrive;
    internal void aia() {
      ahz.Navigate(ahz.IsSingle ? "本盘传输" : "传输队列", null, "", true);
      ahz.Done("已将文件夹加入上传队列", "传输");
    }
  }
  private sealed class ep {
    public string[] ignored;
    public Entry tree;
    public Shell.eo aib;
    public System.Func<string> aic;
    internal void aid(System.IO.DirectoryInfo parent, Entry entry) {
      foreach (System.IO.FileSystemInfo i in parent.EnumerateFileSystemInfos()) {
        // Reparse points (links, junctions) are skipped, so a link to an ancestor cannot make the
        // recursion loop.
        if ((i.Attributes & System.IO.FileAttributes.ReparsePoint) != 0) {
          continue;
        }
        if (i is System.IO.DirectoryInfo d) {
          aid(d, entry.Add(i.Name, true));
        } else if (i is System.IO.FileInfo f && !System.Linq.Enumerable.Contains(ignored, f.Extension, System.StringComparer.OrdinalIgnoreCase)) {
          // Size is stored in decimal megabytes: 2,500,000 bytes gives 2.5.
          entry.Add(f.Name, false, f.Length / 1000000.0);
        }
      }
    }
    internal string aie() {
      // This checks the same conditions as aif, but before anything is queued. It returns a
      // message on refusal or null once the job is queued.
      if (aib.target.Has(tree.Name) || !System.Linq.Enumerable.Contains(aib.ahz.data.Folders, aib.target)) {
        return "目标位置已变化，请重新选择。";
      }
      string a = aib.ahz.UploadBudget(aib.target.Drive, tree.BytesMB);
      if (a != null) {
        return a;
      }
      aib.ahz.data.Enqueue(tree.Name, "上传", "本机", aib.target.Path, tree.BytesMB, 6, 0, "进行中", aic ?? (aic = aif));
      return null;
    }
    internal string aif() {
      // A queued job can run after the tree has changed. It fails if the folder is gone, the
      // folder has moved to another drive (a reference comparison), or the name is now taken. null
      // means success.
      if (!System.Linq.Enumerable.Contains(aib.ahz.data.Folders, aib.target) || (object)aib.target.Drive != (object)aib.targetDrive || aib.target.Has(tree.Name)) {
        return "目标目录已变化。";
      }
      tree.CopyInto(aib.target);
      return null;
    }
  }
  private sealed class fl {
    public Shell akk;
    public System.Windows.Controls.Button selector;
    public System.Windows.Controls.StackPanel n;
    public Drive d;
    internal void akl() {
      akk.DriveMenu(selector);
    }
    internal void akm(string dest, string glyph, string name = null) {
      // dest is a parameter, so each item's lambda keeps its own destination. The third argument
      // highlights the item for the current page.
      n.Children.Add(akk.NavItem(name ?? dest, glyph, () => akk.Navigate(dest, dest == "我的文件" ? akk.LastSingleFolder() : d.Root), akk.page == dest));
    }
  }
  private sealed class fm {
    public string dest;
    public Shell.fl akn;
    internal void ako() {
      akn.akk.Navigate(dest, dest == "我的文件" ? akn.akk.LastSingleFolder() : akn.d.Root);
    }
  }
  private sealed class fs {
    public System.Windows.Controls.WrapPanel bar;
    public Shell alf;
    internal void alg(string label, System.Action action, string icon, string style = "plain") {
      System.Windows.Controls.Button button = Ui.ActionButton(label, action, icon, style);
      button.Margin = new System.Windows.Thickness(0, 1, 4, 1);
      bar.Children.Add(button);
    }
    internal void alh() {
      alf.fileList.SelectedItems.Clear();
    }
    internal void ali() {
      alf.OpenEntry(alf.selected);
    }
    internal void alj() {
      alf.TransferFiles(false);
    }
  }
  private sealed class ft {
    public System.Windows.Controls.Button uploadMenu;
    public Shell.fs alk;
    internal void alm() {
      System.Windows.Controls.ContextMenu menu = new System.Windows.Controls.ContextMenu { PlacementTarget = uploadMenu, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
      Shell.AddMenu(menu, "上传文件", alk.alf.UploadFiles);
      Shell.AddMenu(menu, "上传文件夹", alk.alf.UploadFolder);
      menu.IsOpen = true;
    }
  }
  private sealed class fu {
    public System.Windows.Controls.Button more;
    public Shell.fs aln;
    internal void alo() {
      System.Windows.Controls.ContextMenu menu = aln.alf.SingleFileMenu(aln.alf.selected);
      menu.PlacementTarget = more;
      menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
      menu.IsOpen = true;
    }
  }
  private sealed class fw {
    public System.Windows.Controls.ContextMenu menu;
    public Shell alq;
    public Entry file;
    internal void alr() {
      menu.Items.Clear();
      // With several items selected, the single-item actions are left out of the menu.
      bool many = alq.selection.Count > 1;
      if (!many) {
        Shell.AddMenu(menu, file.IsFolder ? "打开" : "预览", als);
      }
      Shell.AddMenu(menu, "下载", alq.DownloadFiles);
      // With an empty selection the label is the star action; the unstar label needs every
      // selected item starred.
      Shell.AddMenu(menu, alq.selection.Count > 0 && System.Linq.Enumerable.All(alq.selection, (Entry f) => f.Starred) ? "取消星标" : "星标", alq.ToggleStars);
      Shell.AddMenu(menu, "设置标签", alq.EditTags);
      if (alq.ActiveDrive.Sharing) {
        Shell.AddMenu(menu, "创建分享", alq.CreateShare);
      }
      menu.Items.Add(new System.Windows.Controls.Separator());
      Shell.AddMenu(menu, "复制到…", alt);
      Shell.AddMenu(menu, "移动到…", alu);
      Shell.AddMenu(menu, many ? "批量重命名" : "重命名", alv);
      if (!many) {
        if (file.IsFolder) {
          Shell.AddMenu(menu, file.Pinned ? "移除快捷访问" : "固定到快捷访问", alw);
        }
        Shell.AddMenu(menu, "编辑备注", alx);
        Shell.AddMenu(menu, "复制路径", aly);
      }
      Shell.AddMenu(menu, "移入回收站", alq.TrashSelection);
      menu.Items.Add(new System.Windows.Controls.Separator());
      Shell.AddMenu(menu, "查看详情", alz);
    }
    internal void als() {
      alq.OpenEntry(file);
    }
    internal void alt() {
      alq.TransferFiles(false);
    }
    internal void alu() {
      alq.TransferFiles(true);
    }
    internal void alv() {
      if (alq.selection.Count > 1) {
        alq.BatchRename();
        return;
      }
      alq.Rename(file);
    }
    internal void alw() {
      file.Pinned = !file.Pinned;
      alq.Refresh(true);
    }
    internal void alx() {
      alq.EditNote(file);
    }
    internal void aly() {
      alq.CopyDemo(file.Path, "路径");
    }
    internal void alz() {
      alq.detailsShown = true;
      alq.Refresh(true);
    }
    internal void ama(object s, System.Windows.RoutedEventArgs e) {
      // Only an event raised by the menu itself rebuilds it; events bubbling up from its items are
      // ignored. Rebuilding on each open keeps the labels in step with the current selection.
      if (e.OriginalSource == menu) {
        alr();
      }
    }
  }
}
}
