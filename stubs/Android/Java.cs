// Stand-in for Android: the Java classes of Mono.Android the app uses (Java.Lang, Java.IO), over .NET files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        /// <summary>
        /// Does nothing here, whereas Mono.Android's Dispose releases the reference to the
        /// underlying Java object.
        /// </summary>
        public void Dispose() { }
    }

    public interface ICharSequence : IJavaObject, IEnumerable<char>
    {
        char CharAt(int index);
        int Length();
        ICharSequence SubSequenceFormatted(int start, int end);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname) { Path = pathname; }
        public File(string parent, string child) { Path = System.IO.Path.Combine(parent, child); }
        public File(File parent, string child) : this(parent.Path, child) { }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string CanonicalPath => new FileInfo(AbsolutePath).ResolveLinkTarget(true)?.FullName ?? AbsolutePath;
        public File ParentFile => System.IO.Path.GetDirectoryName(AbsolutePath) is string p ? new File(p) : null;
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public bool Mkdirs() { if (Directory.Exists(Path)) return false; Directory.CreateDirectory(Path); return true; }

        public bool Delete()
        {
            if (System.IO.File.Exists(Path)) System.IO.File.Delete(Path);
            else if (Directory.Exists(Path) && Directory.GetFileSystemEntries(Path).Length == 0) Directory.Delete(Path);
            else return false;
            return true;
        }

        public override string ToString() => Path;
    }

    public abstract class InputStream : Java.Lang.Object { }
    public abstract class OutputStream : Java.Lang.Object { }

    public class FileInputStream : InputStream
    {
        readonly Stream stream;
        public FileInputStream(File file) { stream = System.IO.File.OpenRead(file.Path); }

        public int Read(byte[] b)
        {
            int n = stream.Read(b, 0, b.Length);
            if (n > 0) return n;
            // At end of stream this stub closes its file before returning -1, whereas Java's
            // FileInputStream stays open until close() is called.
            stream.Dispose();
            return -1;
        }
    }

    public class ByteArrayOutputStream : OutputStream
    {
        readonly MemoryStream buffer = new MemoryStream();
        public ByteArrayOutputStream() { }
        public void Write(byte[] b, int off, int len) => buffer.Write(b, off, len);
        public byte[] ToByteArray() => buffer.ToArray();
    }
}
