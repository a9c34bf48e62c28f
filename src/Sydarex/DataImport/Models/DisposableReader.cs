/*
 * Base for readers that own a BinaryReader set by subclasses. Disposing through IDisposable closes
 * the reader once; the finalizer only marks the object disposed and leaves the reader untouched.
 */
using System;
using System.IO;

namespace Sydarex.DataImport.Models
{
public abstract class DisposableReader
    : IDisposable
{
    protected DisposableReader()
    {
    }

    protected virtual void Dispose(
        bool
        disposing)
    {
        if (!disposed)
        {
            if (disposing && reader != null)
            {
                reader.Close();
                reader = null;
            }

            disposed = true;
        }
    }

    ~DisposableReader()
    {
        Dispose(false);
    }

    void IDisposable.Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected BinaryReader reader;
    private bool disposed;
}
}
