/*
 * Finds files under a root directory whose names match a pattern plus an extension, searching all
 * subdirectories through the injected IDirectory.
 */
using System;
using System.Security.Permissions;
using System.IO;
using Ninject;
using SystemInterface.IO;
using SystemWrapper.IO;

namespace Runner.Core
{
	public class FileDiscovery : IFileDiscovery
	{
		static SystemInterface.IO.IDirectory _directory;

		public FileDiscovery(IDirectory injectedDirectory)
		{
			_directory = injectedDirectory;
		}

		/// <summary>
		/// Empty or null arguments throw ArgumentException. The extension is given a leading dot if
		/// it lacks one, so "cs" with pattern "test_*" searches for "test_*.cs". A root that does
		/// not exist yields an empty array instead of an exception.
		/// </summary>
		public string[] FindFiles(string rootpath, string patternForFile, string extension)
		{
		    if (String.IsNullOrEmpty(rootpath))
		        throw new ArgumentException("Rootpath is null");
            if (String.IsNullOrEmpty(patternForFile))
                throw new ArgumentException("Pattern For File is null");
            if (String.IsNullOrEmpty(extension))
                throw new ArgumentException("Extension is null");
            
            if (extension[0]!='.')
                extension = "."+extension;

            if (_directory.Exists(rootpath))
                return _directory.GetFiles(rootpath, patternForFile + extension, SearchOption.AllDirectories);

		    return new String[]{};
		}
	}
}
