/*
 * Starts the Windows Forms application with MainForm as its main window. Exceptions from the UI
 * thread and from other threads go to one handler, which shows a message, logs the exception as
 * fatal and ends the process.
 */
namespace Startup
{
	using System;
	using System.Windows.Forms;

	/// Holds the application start-up and bootstrapping logic.
	internal static class Program
	{
		[STAThread]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void Main()
		{
			Application.ThreadException += Program.OnThreadException;
			// CatchException makes UI-thread exceptions raise ThreadException. It has to be set
			// before any window is created, so it comes before Application.Run.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			AppDomain.CurrentDomain.UnhandledException += Program.OnUnhandledException;
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new BramebexHHGenerator.MainForm());
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject may not be an Exception, and then null is logged.
			Program.HandleFatalException(e.ExceptionObject as System.Exception);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			Program.HandleFatalException(e.Exception);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void HandleFatalException(System.Exception exception)
		{
			try
			{
				System.Windows.Forms.MessageBox.Show(Strings.Resources.PepD9sAI71(25438), Strings.Resources.PepD9sAI71(5098), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
				Logging.Logger.Fatal(Diagnostics2.LogCategories.Default(), exception);
			}
			finally
			{
				// The finally block ends the process with exit code 1000 even if showing the
				// message or logging throws.
				System.Environment.Exit(1000);
			}
		}
	}
}
