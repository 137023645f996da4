using System;
using System.Windows.Forms;

namespace ApplicationUploader
{
	static class Program
	{
		/// <summary>
		/// Arguments: [folder [hmiOnly:1] [restore:1]]
		/// </summary>
		[STAThread]
		static void Main( string[] args )
		{
			Application.Run( new MainForm( args ) );
		}
	}
}
