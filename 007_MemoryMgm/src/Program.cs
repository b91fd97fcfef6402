/*
 * Starts the Windows Forms message loop with FrmMemoryMgm as the main window.
 */
using System;
using System.Windows.Forms;

namespace MemoryMgm
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new FrmMemoryMgm());
		}
	}
}
