/*
 * Entry point: runs the settings main form on a single-threaded message loop.
 */
using System;
using System.Windows.Forms;

namespace CommunicationSettings
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run( new MainForm() );
		}
	}
}
