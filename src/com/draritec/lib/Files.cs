/*
 * Copies all files and subfolders of one existing directory into another existing directory. If
 * either is missing, it logs to DevPanel and copies nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;

namespace com.draritec.lib {
	public static class Files
	{
		public static void CopyContents(string sourcePath, string destinationPath) {
			if(!Directory.Exists(sourcePath)) {
				DevPanel.Log("Files.CopyContents: Source does not exist: "+sourcePath);
				return;
			}
			if(!Directory.Exists(destinationPath)) {
				DevPanel.Log("Files.CopyContents: Destination does not exist: "+destinationPath);
				return;
			}

			DirectoryInfo source = new DirectoryInfo(sourcePath);
			DirectoryInfo destination = new DirectoryInfo(destinationPath);
			CopyContentsRecursively(source, destination);
		}

		private static void CopyContentsRecursively(DirectoryInfo source, DirectoryInfo destination)
      	{
        	if (!Directory.Exists(destination.FullName))
         {
            Directory.CreateDirectory(destination.FullName);
         }

         foreach (FileInfo fi in source.GetFiles())
         {
            // Passing true to CopyTo overwrites a file of the same name already in the
            // destination.
            fi.CopyTo(Path.Combine(destination.ToString(), fi.Name), true);
         }

	    	foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
	     	{
		    	// CreateSubdirectory returns the matching target folder. The recursion then fills
		    	// it depth-first, one source subfolder at a time.
		    	DirectoryInfo nextTargetSubDir = destination.CreateSubdirectory(diSourceSubDir.Name);
		    	CopyContentsRecursively(diSourceSubDir, nextTargetSubDir);
	    	}
    	}
	}
} // com.draritec.lib
