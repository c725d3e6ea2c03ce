// Stand-in for LanveTec.ENController.UI.Controller, the maker's script controller, which is another
// program and not part of this project; its script language is shown nowhere in the project.
// It loads the script file, so that a file that can't be read fails as it would, and lets the
// client's code run on; it runs no script.
using System.Xml;

namespace LanveTec.ENController.UI
{
	/// <summary>
	/// Holds a loaded script file.
	/// </summary>
	public class Controller
	{
		private XmlDocument mScript = new XmlDocument();

		public Controller(string fileName)
		{
			mScript.XmlResolver = null;
			mScript.Load(fileName);
		}

		/// <summary>
		/// Would run the script's next step: the stand-in has none to run.
		/// </summary>
		public void ExecuteNext()
		{
		}

		/// <summary>
		/// Would tell the script that the application is running.
		/// </summary>
		public void OnApplicationRunning()
		{
		}
	}
}
