using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
namespace InstallerWrapper
{
	/// <summary>
	/// Displays a folder selection dialog box and returns the selected path
	/// as a string.
	/// </summary>
	public class BrowseForFolder : FolderNameEditor
	{
	
		public string BACKSLASH = "\\";
		
		/// <summary>
		/// Displays the folder selector dialog box and returns the name of
		/// the directory the user selects.
		/// </summary>
		/// <param name="title">
		/// Title to display in the folder selector dialog
		/// box.</param>
		/// <returns>
		/// Returns the selected path string, or null if the user cancels.</returns>
		public string SelectFolder(string title)
		{
			// FolderBrowser is a nested type of FolderNameEditor, which is why this class derives
			// from it. A new browser is created on every call.
			myFolderBrowser = new FolderBrowser();
			myFolderBrowser.Description = title;
			if(myFolderBrowser.ShowDialog() != DialogResult.OK)
			{
				return null;
			}
			string path = myFolderBrowser.DirectoryPath;
			if ((path.Length > 0) && (path.EndsWith(BACKSLASH)))
			{
				path += BACKSLASH;
			}
			return path;
		}

		~BrowseForFolder()
		{
			myFolderBrowser.Dispose();
		}

		private	FolderNameEditor.FolderBrowser myFolderBrowser;

	}// class
}
