/*
 * Keeps the parsed tools in an ArrayList in the order addTool receives them; ToolsList returns
 * that same list object, not a copy.
 */
using System.Collections;

namespace InstallerWrapper
{
	public class ToolsInfo
	{
		private ArrayList toolsList;
		
		
		public ArrayList ToolsList{ get{ return toolsList; } }
		
		public ToolsInfo()
		{
			toolsList = new ArrayList();
		}
		
		public void addTool(tool toolObj)
		{
			toolsList.Add(toolObj);
		}
		/// <summary>
		/// This describes a tool or executable behavior
		/// </summary>
		public struct tool
		{
			public string name;
			public bool waitUntilComplete;
			public string command;
			public string parameters;
			public bool changeInstallDir;
			public string defaultInstallDir;
			
			/// <summary>
			/// Each argument is stored unchanged; tool is a struct, so casting an entry out of the
			/// list yields a copy of these fields.
			/// </summary>
			public tool(string name,bool waitUntilComplete,string command,string parameters,bool changeInstallDir,string defaultInstallDir)
			{
				this.name = name;
				this.waitUntilComplete = waitUntilComplete;
				this.command = command;
				this.parameters = parameters;
				this.changeInstallDir = changeInstallDir;
				this.defaultInstallDir = defaultInstallDir;
			}
			
		}
		
	}
}
