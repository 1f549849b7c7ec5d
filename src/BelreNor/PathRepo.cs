/*
 * Holds validated directory paths for sources, a framework, tests and output, and gathers the .c
 * files found at any depth under the source and test directories. Each path setter checks
 * existence through the injected IDirectory. SourcePath must therefore be set before
 * FindSourceFiles, and TestFilePath before FindTestFiles. The found lists sit in properties that
 * can also be assigned directly without checks.
 */
using System;
using System.IO;
using SystemInterface.IO;

namespace BelreNor
{
    public class PathRepo
    {
        private string      _sourcePath;
        private string      _unityFrameworkPath;
        private string      _testFilePath;
        private string      _outputPath;

        private string[]    _sourceFileList;
        private string[]    _testFileList;

        private IDirectory  _directory;

        public PathRepo(IDirectory directory)
        {
            _directory  = directory;
        }

        public string SourcePath
        {
            get { return _sourcePath; }
            set
            {
                // A null value throws ArgumentException. A path that IDirectory reports missing
                // also throws and keeps the previous value. The other three path setters follow
                // the same rule.
                if (value == null)      throw new ArgumentException("No Path Provided");
                if (_directory.Exists(value)) _sourcePath = value;
                else throw new ArgumentException("Path not found");
            }
        }

        public string UnityFrameworkPath
        {
            get { return _unityFrameworkPath; }
            set
            {
                if (value == null)      throw new ArgumentException("No Path Provided");
                if (_directory.Exists(value)) _unityFrameworkPath = value;
                else throw new ArgumentException("Path not found");
            }
        }

        public string TestFilePath
        {
            get { return _testFilePath; }
            set
            {
                if (value == null)      throw new ArgumentException("No Path Provided");
                if (_directory.Exists(value)) _testFilePath = value;
                else throw new ArgumentException("Path not found");
            }
        }

        public string OutputPath
        {
            get { return _outputPath; }
            set
            {
                if (value == null)      throw new ArgumentException("No Path Provided");
                if (_directory.Exists(value)) _outputPath = value;
                else throw new ArgumentException("Path not found");
            }
        }

        public void FindSourceFiles()
        {
            // The list is stored before the emptiness check, so after the exception SourceFileList
            // holds the empty array.
            SourceFileList = _directory.GetFiles(SourcePath, "*.c", SearchOption.AllDirectories);
            if (SourceFileList.Length == 0) throw new FileNotFoundException("No Source Files present");
        }

        public string[] SourceFileList
        {
            get { return _sourceFileList; }
            set { _sourceFileList = value; }
        }

        public void FindTestFiles()
        {
            // Same rule as FindSourceFiles, searching TestFilePath for *.c files at any depth.
            TestFileList = _directory.GetFiles(TestFilePath, "*.c", SearchOption.AllDirectories);
            if (TestFileList.Length == 0) throw new FileNotFoundException("No Test Files present");
        }

        public string[] TestFileList
        {
            get { return _testFileList; }
            set { _testFileList = value; }
        }
    }
}
