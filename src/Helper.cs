using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Text;
namespace InstallerWrapper
{
	/// <summary>
	/// Reads ToolsList.xml from the current directory and starts the listed commands one at a time.
	/// </summary>
	public class Helper
	{
		static public string TOOL_CONFIG_FILE = "ToolsList.xml";
		static public string TOOL_TAG = "tool";
		static public string NAME_TAG = "name";
		static public string WAITUNTILCOMPLETE_TAG = "waitUntilComplete";
		static public string COMMAND_TAG = "command";
		static public string PARAMETERS_TAG = "parameters";
		
		public ToolsInfo m_toolsInfo;
		public int WAIT_PERIOD = 180000; // 3 mins
		public System.Diagnostics.Process process = null;
		public String toolPath;
		
		public string MSIEXEC_TOOL_NAME = "msiexec";
		public string INSTALL_OPTION = "/i";
		public char SPACE = ' ';
		
		// used in config file elements
		public string CHANGE_INSTALLDIR_TAG = "changeInstallDir";
		public string DEFAULT_INSTALLDIR_TAG = "defaultInstallPath";
		
		// used to build the targest directory parameter
		public string TARGETDIR = "TARGETDIR";
		public string EQUAL = "=";
		public string QUOTE = "\"";
		// for detecting .msi exe scripts (original .msi files only as of now)
		public string MSI_EXTN = ".msi";

		public Helper()
		{
			m_toolsInfo = new ToolsInfo();
			// Captured once so runCommand can restore it, because the .msi handling changes the
			// current directory.
			toolPath = Directory.GetCurrentDirectory();
		}
		
		/// <summary>
		/// Read the config file and create list of installation/uninstallation tools
		/// </summary>
		public void ReadConfig()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(TOOL_CONFIG_FILE);
			XmlNodeList tools = doc.GetElementsByTagName(TOOL_TAG);
			if(tools.Count>0)
			{
				for(int toolEntryCount=0;toolEntryCount<tools.Count;toolEntryCount++)
				{
					//Read each product element
					XmlElement toolEntry = (System.Xml.XmlElement)tools[toolEntryCount];
					string name = toolEntry.GetAttribute(NAME_TAG);
					// A missing or non-boolean attribute makes Convert.ToBoolean throw
					// FormatException, which is not caught here.
					bool waitUntilComplete = System.Convert.ToBoolean(toolEntry.GetAttribute(WAITUNTILCOMPLETE_TAG));
				
					bool changeInstallDir = System.Convert.ToBoolean(toolEntry.GetAttribute(CHANGE_INSTALLDIR_TAG));
					string defaultInstallDir = toolEntry.GetAttribute(DEFAULT_INSTALLDIR_TAG);
					
					string command="",parameters="";
					XmlNodeList entries = toolEntry.GetElementsByTagName(COMMAND_TAG);
					// Only the first command and the first parameters element of each tool are
					// used.
					if(entries.Count>0)
					{
						command = entries[0].InnerText;
					}
					XmlNodeList toolParameters = toolEntry.GetElementsByTagName(PARAMETERS_TAG);
					if(toolParameters.Count>0)
					{
						parameters = toolParameters[0].InnerText;
						// Only the outer quotes are removed, and any inner quotes are kept.
						parameters = parameters.TrimStart('\"');
						parameters = parameters.TrimEnd('\"');
					}
					ToolsInfo.tool tool = new ToolsInfo.tool(name,waitUntilComplete,command,parameters,changeInstallDir,defaultInstallDir);
					m_toolsInfo.addTool(tool);
				}
			}
			else
			{
				// With no tool elements, the tool list stays empty and the form shows no items.
				MessageBox.Show("No tools listed in config file.");
				return;
			}
		}
		
		/// <summary>
		/// Return list of tools parsed from the config file
		/// </summary>
		/// <returns>List of tools</returns>
		public System.Collections.ArrayList GetToolList()
		{
			return m_toolsInfo.ToolsList;
		}
		
		/// <summary>
		/// Constructs the valid command and parameter used to install/uninstall tools
		/// </summary>
		/// <param name="toolEntry">tool entry that contains the tool and parameter info</param>
		/// <returns>0 if success, -1 if failure</returns>
		public int runCommand(ToolsInfo.tool toolEntry)
		{
			string name = toolEntry.name;
			string command = toolEntry.command;
			string parameters = toolEntry.parameters;
			bool waitUntilComplete = toolEntry.waitUntilComplete;
			bool changeInstallDir = toolEntry.changeInstallDir;
			string defaultInstallDir = toolEntry.defaultInstallDir;
			
			// Restore the start directory first, because a previous .msi run may have left another
			// directory current.
			Directory.SetCurrentDirectory(toolPath);	
			try 
			{
				// cleaning of parameters for msi exe files for proper msiexec  flagging
				if(parameters.Trim().Length>0 && command.EndsWith(MSIEXEC_TOOL_NAME) && parameters.IndexOf(INSTALL_OPTION)!=-1)
				{
					// For example, "/i pkg\a.msi /qn" becomes "/i a.msi /qn", run from the pkg
					// folder.
					string[] paramList = parameters.Split(SPACE);

					for(int i=0;i<paramList.Length;i++)
					{
						if(paramList[i].Equals(INSTALL_OPTION))
						{
							// A relative path resolves against toolPath, since the current
							// directory was just reset.
							string msiPath = paramList[i+1];
							FileInfo fileInfo = new FileInfo(msiPath);
							Directory.SetCurrentDirectory(fileInfo.DirectoryName);
							parameters = parameters.Replace(msiPath,fileInfo.Name);
							break;
						}
					}
				}	
				if(changeInstallDir)
				{
					string queryMessage = "Installation directory for " + name + " is set to " + defaultInstallDir + ". Do you want to change it?";
					DialogResult changeLib =  MessageBox.Show(queryMessage,String.Empty,MessageBoxButtons.YesNo);
	 				if(changeLib == DialogResult.Yes)
	 				{
	 					// Build targetdir to change the installation directory
						string changedParameters = changeInstallationDirectory(name,command,parameters);
						// A cancelled folder dialog keeps the default folder, as No does.
						if(changedParameters == null)
						{
							changeLib = DialogResult.No;
						}
						else
						{
							parameters = changedParameters;
						}
	 				}
				if(changeLib == DialogResult.No)
				{
					// For a plain executable, the default folder replaces all of the configured
					// parameters.
					if(!command.EndsWith(MSIEXEC_TOOL_NAME) && !command.EndsWith(MSI_EXTN))
					{
						parameters = SPACE + defaultInstallDir;
					}
				}
				}
				// The previous tool's handle is released only once this one has started, so Exit
				// still ends the previous tool when this one fails to start.
				System.Diagnostics.Process previous = process;
				// If the start fails, the exception goes to the catch below, which reports the
				// full command line.
				process = Process.Start(command,parameters);
				if(previous != null)
				{
					previous.Dispose();
				}
				bool isPassed = true;
				if(waitUntilComplete)
				{
					// WaitForExit returns false if the tool is still running after WAIT_PERIOD
					// milliseconds.
					isPassed = process.WaitForExit(WAIT_PERIOD);
				}
				if(waitUntilComplete && !isPassed)
				{
					// the process did not finish within the wait period
					process.Kill();
					// Throwing routes a timeout to the same failure message as a start error.
					throw new Exception(); 
				}			
			}
			catch
			{
				MessageBox.Show(command + " " + parameters + " failed to execute.");	
				return -1;
			}
				
			return 0;
		}
		
		/// <summary>
		/// Kills the spawned instance of the running process
		/// </summary>
		public void killRunningProcess()
		{
			if (process != null && !process.HasExited)
			{
				process.Kill();
			}
		}

		/// <summary>
		/// Builds ONLY the targetdir parameter that is required to installation directory
		/// </summary>
		/// <param name="path">path for installation</param>
		/// <returns>query string with targetdir parameter appended</returns>
		private string buildTargetDirPath(string path)
		{
			// For example, C:\Apps gives TARGETDIR="C:\Apps".
			return TARGETDIR + EQUAL + QUOTE + path + QUOTE;
		}
		
		/// <summary>
		/// Call back method to ask the user for new path and then construct the proper installation path. New path could be 
		/// folder path name or proper targetDir parameter based on the nature of instllation (exe, msiexec or quiet etc )
		/// </summary>
		/// <returns>Path in string format, or null if the user cancels the folder selection</returns>
		private	string changeInstallationDirectory(string name,string command,string parameters)
		{
			BrowseForFolder folderSelector = new BrowseForFolder();
			string selectedFolder = folderSelector.SelectFolder("Please select a folder for the installation");
			if(selectedFolder == null)
			{
				return null;
			}
			if(parameters.Length>0)
			{
				// Detect the presence of targetdir in the parameters
				if(parameters.IndexOf(TARGETDIR)!=-1)
				{
					StringBuilder newParam = new StringBuilder();
					string[] paramList = parameters.Split(SPACE);
						
					// find the targetdir and replace with new one
					for(int i=0;i<paramList.Length;i++)
					{
						if(paramList[i].IndexOf(TARGETDIR)!=-1)
						{
							// A quoted folder with spaces goes on in the next tokens, up to its
							// closing quote: those are dropped too.
							int quotes = paramList[i].Split('\"').Length - 1;
							for(int j=i+1;quotes%2==1 && j<paramList.Length;j++)
							{
								quotes += paramList[j].Split('\"').Length - 1;
								paramList[j] = null;
							}
							paramList[i] = buildTargetDirPath(selectedFolder); 
							break;
						}
					}
						
					// now build the parameter sting from paramList
					for(int i=0;i<paramList.Length;i++)
					{
						if(paramList[i] == null)
						{
							continue;
						}
						if(newParam.Length>0)
						{
							newParam.Append(SPACE);
						}	
						newParam.Append(paramList[i]);
					}
					parameters = newParam.ToString();
				}				
				else
				{
					parameters = parameters + SPACE + buildTargetDirPath(selectedFolder);
				}
			}
			else
			{
				string targetPath = buildTargetDirPath(selectedFolder);
				// With no parameters, msiexec gets /i followed by the tool name as the package,
				// then the target directory.
				if(command.EndsWith(MSIEXEC_TOOL_NAME))
				{
					// appended path with install option
					parameters = INSTALL_OPTION + SPACE + name + SPACE + targetPath;
				}
				else if(command.EndsWith(MSI_EXTN))
				{
					parameters = parameters + SPACE + targetPath; 
				}
				else
				{
					// Other executables get the chosen folder as a bare argument.
					parameters = parameters + SPACE  + selectedFolder;
				}
			}
			return parameters;
		}

	}// class
}
