using System;
using System.Windows.Forms;

namespace ucore_emulator
{
	static class Program
	{
		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// The emulator runs only while this window is open, and closing it ends the program.
			Application.Run(new EmulatorForm());
		}
	}
}
