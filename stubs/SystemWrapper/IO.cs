// Stand-in for the SystemWrapper library (not served by the package registry): the file,
// directory and stream wrappers, handing each call on to System.IO.
using System.IO;
using SystemInterface;
using SystemInterface.IO;

namespace SystemInterface.IO
{
    public interface IFile
    {
        bool Exists(string path);
        IFileStream Open(string path, FileMode mode);
        string[] ReadAllLines(string path);
        void WriteAllLines(string path, string[] contents);
        IDateTime GetLastWriteTime(string path);
    }

    public interface IDirectory
    {
        bool Exists(string path);
        string[] GetFiles(string path, string searchPattern, SearchOption searchOption);
        string[] GetDirectories(string path, string searchPattern, SearchOption searchOption);
    }

    public interface IFileStream
    {
        /// <summary>
        /// The wrapped stream, for readers such as the XML serializer.
        /// </summary>
        Stream StreamInstance { get; }
        void Close();
    }

    public interface IStreamWriter
    {
        bool AutoFlush { get; set; }
        void WriteLine(string value);
    }
}

namespace SystemWrapper.IO
{
    public class FileWrap : IFile
    {
        public bool Exists(string path)                             { return File.Exists(path); }
        public IFileStream Open(string path, FileMode mode)         { return new FileStreamWrap(File.Open(path, mode)); }
        public string[] ReadAllLines(string path)                   { return File.ReadAllLines(path); }
        public void WriteAllLines(string path, string[] contents)   { File.WriteAllLines(path, contents); }
        public IDateTime GetLastWriteTime(string path)              { return new SystemWrapper.DateTimeWrap(File.GetLastWriteTime(path)); }
    }

    public class DirectoryWrap : IDirectory
    {
        public bool Exists(string path) { return Directory.Exists(path); }

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(path, searchPattern, searchOption);
        }

        public string[] GetDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetDirectories(path, searchPattern, searchOption);
        }
    }

    public class FileStreamWrap : IFileStream
    {
        public FileStreamWrap(Stream stream)
        {
            StreamInstance = stream;
        }

        public Stream StreamInstance { get; private set; }
        public void Close() { StreamInstance.Close(); }
    }

    public class StreamWriterWrap : IStreamWriter
    {
        private StreamWriter _writer;

        public StreamWriterWrap(StreamWriter writer)
        {
            _writer = writer;
        }

        public bool AutoFlush
        {
            get { return _writer.AutoFlush; }
            set { _writer.AutoFlush = value; }
        }

        public void WriteLine(string value) { _writer.WriteLine(value); }
    }
}
