using System;
using System.IO;
using System.Windows.Forms;
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Text;

namespace Melbelor.ZAF.Activity.UI
{
	/// <summary>
	/// The program's start
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Opens the experiment file given as argument, or creates it there (without one it says so and ends), shows the main window and saves the experiment when it closes
		/// </summary>
		[STAThread]
		public static void Main( string[] args )
		{
			Application.EnableVisualStyles();
			if ( args.Length == 0 )
			{
				MessageBox.Show(NZCTxtMessages.NoExperimentFile, NZCTxtStrings.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			bool bExists = File.Exists(args[ 0 ]);
			NZCActSActivityExperiment experiment = bExists ? NZCActSActivityExperiment.Open(args[ 0 ]) : new NZCActSActivityExperiment() { FilePath = args[ 0 ] };
			if ( !bExists )
				experiment.Save();

			NZCActUIMainWindow mainWindow = new NZCActUIMainWindow(experiment);
			experiment.EventMediator.Send(bExists ? ApplicationEvent.NZEventExperimentOpened : ApplicationEvent.NZEventExperimentCreated);
			Application.Run(mainWindow);
			experiment.Save();
		}
	}
}
