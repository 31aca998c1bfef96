/*
 * A stream that holds no data. It reports that it cannot read, seek or write, has zero length and
 * position, returns 0 from every Read and Seek, and ignores writes, flushes and length or position
 * changes.
 */
using System.IO;
using UnityEngine;

public class _FileStream : Stream
{
    public override bool CanRead
    {
        get { return false; }
    }

    public override bool CanSeek
    {
        get { return false; }
    }

    public override bool CanWrite
    {
        get { return false; }
    }

    public override long Length
    {
        get { return 0; }
    }

    public override long Position
    {
        get { return 0; }
        set { }
    }

    public override void Flush()
    {
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        // Returning 0 signals end of stream, so any reader stops at once.
        return 0;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        return 0;
    }

    public override void SetLength(long value)
    {
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
    }
}
