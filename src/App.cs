/*
 * Subscribes to the app domain's unhandled-exception event so any uncaught error is logged, shown
 * in an error box, and then ends the process with exit code 1.
 */
using System;
using System.Windows;

namespace Nortetro.FinanceExplorer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    partial class App : Application
    {
		public App()
		{
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			string msg;

			// Write to log
			if (e.ExceptionObject is Exception ex)
			{
				Log.Write(ex);
				msg = ex.Message;
			}
			else
			{
				// Thrown objects that are not Exceptions are logged by their string form.
				Log.Write(e.ExceptionObject.ToString());
				msg = e.ExceptionObject.ToString();
			}
			MessageBox.Show(msg, "Unexpected Error", MessageBoxButton.OK, MessageBoxImage.Error);

			// Runs only after the user closes the message box, since Show blocks until then.
			Environment.Exit(1);
		}
    }
}
