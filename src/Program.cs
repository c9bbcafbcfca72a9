/*
 * Runs MainForm in a Windows Forms message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace Core
{
	// プログラムの開始
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run( new MainForm() );
		}
	}
}
