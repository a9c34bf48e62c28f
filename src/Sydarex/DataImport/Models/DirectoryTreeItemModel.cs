/*
 * Models one folder node in a directory tree that loads lazily. Each new node holds a shared
 * placeholder child so the view shows an expander. The first time IsExpanded is set, the
 * placeholder is replaced by the real subfolders. Expanding a node also expands every ancestor,
 * and nodes compare equal by full path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sydarex.Common;

namespace Sydarex.DataImport.Models
{
internal class DirectoryTreeItemModel : ModelBase, IEquatable<DirectoryTreeItemModel>
{
    /// <summary>
    /// Used only for the placeholder, which has no Directory and therefore a null FullName.
    /// </summary>
    private DirectoryTreeItemModel()
        : base()
    {
    }

    public DirectoryTreeItemModel(
        DriveInfo d)
        : this(null, d.RootDirectory)
    {
    }

    public DirectoryTreeItemModel(
        DirectoryTreeItemModel parent,
        DirectoryInfo d)
        : base()
    {
        children = new ObservableCollectionEx<DirectoryTreeItemModel>()
        {
            dummy_child
        };

        Directory = d;
        this.parent = parent;
    }

    public static bool operator ==(
        DirectoryTreeItemModel x,
        DirectoryTreeItemModel
        y)
    {
        // Two nulls are equal; in every other case the comparison goes to Equals, which compares
        // FullName.
        return (ReferenceEquals(x, null)) ? ReferenceEquals(y, null) : x.Equals(y);
    }

    public static bool operator !=(
        DirectoryTreeItemModel x,
        DirectoryTreeItemModel
        y)
    {
        return !(x == y);
    }

    public ObservableCollectionEx<DirectoryTreeItemModel> Children
    {
        get { return children; }
    }

    public DirectoryInfo Directory { get; private set; }

    public string FullName
    {
        get { return (Directory != null) ? Directory.FullName : null; }
    }

    public bool IsExpanded
    {
        get { return is_expanded; }

        set
        {
            if (value != is_expanded)
            {
                is_expanded = value;

                OnPropertyChanged("IsExpanded");
            }

            // The setter has no early return, so every set while expanded walks up to the root.
            if (is_expanded && parent != null)
                parent.IsExpanded = true;

            // Loading runs on any set, including false, as long as only the placeholder is
            // present. Because == compares FullName, any child without a Directory also matches
            // here.
            if (Children.Count == 1 && Children[0] == dummy_child)
            {
                Children.Remove(dummy_child);

                // Any failure while listing folders, such as denied access, is swallowed, and the
                // node keeps whatever children were added before it.
                try
                {
                    if (Directory != null)
                    {
                        foreach (var child in Directory.EnumerateDirectories().
                            Where(x => (x.Attributes & FileAttributes.System) == 0).
                            Select(x => new DirectoryTreeItemModel(this, x)))
                        {
                            Children.Add(child);
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }

    public bool IsSelected
    {
        get { return is_selected; }

        set
        {
            if (value != is_selected)
            {
                is_selected = value;

                OnPropertyChanged("IsSelected");
            }
        }
    }

    public string Name
    {
        get { return (Directory != null) ? Directory.Name : null; }
    }

    public DirectoryTreeItemModel Parent
    {
        get { return parent; }
    }

    public bool Equals(
        DirectoryTreeItemModel x)
    {
        // The path comparison is ordinal and case-sensitive; GetHashCode hashes the same string so
        // the two stay consistent.
        return (!ReferenceEquals(x, null)) && string.Equals(FullName, x.FullName);
    }

    public override bool Equals(
        object
        x)
    {
        return Equals(x as DirectoryTreeItemModel);
    }

    public override int GetHashCode()
    {
        return (!ReferenceEquals(FullName, null)) ? FullName.GetHashCode() : 0;
    }

    private readonly ObservableCollectionEx<DirectoryTreeItemModel>
        children;

    private readonly DirectoryTreeItemModel
        parent;

    private bool is_expanded;
    private bool is_selected;

    private static readonly DirectoryTreeItemModel
        dummy_child = new DirectoryTreeItemModel();
}
}
