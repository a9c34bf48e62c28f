/*
 * Holds the root list of ready drives for a directory tree and keeps it in step as drives appear
 * or disappear. A WMI watcher reports logical-disk instance events for two drive types. Each event
 * rebuilds the drive list and merges it into Children, inserting new drives in path order and
 * removing those that are gone. Disposing stops the watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using Sydarex.Common;
using Sydarex.DataImport.Views;

namespace Sydarex.DataImport.Models
{
internal class DirectoryTreeViewModel : ViewModelBase<IDirectoryTreeView>
{
    public DirectoryTreeViewModel(
        IDirectoryTreeView
        view)
        : base(view)
    {
        try
        {
            watcher = new ManagementEventWatcher(new WqlEventQuery(
                "select * from __InstanceOperationEvent " +
                "within 1 where TargetInstance isa 'Win32_LogicalDisk' " +
                "and (TargetInstance.DriveType=2 or TargetInstance.DriveType=5)"));
            watcher.EventArrived += OnWMIEvent;
            watcher.Start();

            this.WriteTraceLine("watcher started");
        }
        catch (ManagementException)
        {
            // Without WMI the tree still works, but it no longer tracks drive changes.
            watcher = null;
        }

        children = new ObservableCollectionEx<DirectoryTreeItemModel>(Drives);
    }

    public ObservableCollectionEx<DirectoryTreeItemModel> Children
    {
        get { return children; }
    }

    private IEnumerable<DirectoryTreeItemModel>
        Drives
    {
        get
        {
            return (from d in
                        (from d in DriveInfo.GetDrives()
                        orderby d.RootDirectory.FullName
                        where d.IsReady
                        select d) select new DirectoryTreeItemModel(d));
        }
    }

    private void OnWMIEvent(
        object
        sender,
        EventArrivedEventArgs
        e)
    {
        if (Children != null)
        {
            var ds = Drives;
            var dds = Children.ToList();

            foreach (var d in ds.Except(dds))
            {
                // Except and BinarySearch both depend on equality and order by FullName, which
                // matches the order Drives uses; ~k turns a miss into its insertion point.
                int k = dds.BinarySearch(d,
                    (x, y) => string.Compare(x.FullName, y.FullName));

                Children.Insert((k < 0) ? (~k) : k, d);
                // The local copy gets the same insert, so later binary searches see the new item.
                dds.Insert((k < 0) ? (~k) : k, d);
            }

            // Newly inserted drives are in ds, so only drives no longer ready or present are
            // removed.
            foreach (var d in dds.Except(ds))
            {
                Children.Remove(d);
            }
        }
    }

    protected override void Dispose(
        bool
        disposing)
    {
        if (!is_disposed)
        {
            if (disposing)
            {
                if (watcher != null)
                {
                    watcher.Stop();
                    watcher = null;

                    this.WriteTraceLine("watcher stopped");
                }

                is_disposed = true;
            }
        }

        base.Dispose(disposing);
    }

    private readonly ObservableCollectionEx<DirectoryTreeItemModel>
        children;

    private bool is_disposed;
    private System.Management.ManagementEventWatcher watcher;
}
}
