using System;

namespace Nortetro.FinanceExplorer
{
    /// <summary>
    /// Shows its text on the main window's status bar until it is disposed.
    /// </summary>
    internal class StatusScope : IDisposable
    {
        public StatusScope(string text)
        {
            Globals.frmController.StatusBar.PushStatusText(text);
        }

        public void Dispose()
        {
            Globals.frmController.StatusBar.PopStatusText();
        }
    }
}
