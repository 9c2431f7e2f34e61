using System;
using System.Windows.Input;

namespace Nortetro.FinanceExplorer
{
    /// <summary>
    /// Shows the wait cursor, or the cursor given, until it is disposed.
    /// </summary>
    internal class CursorScope : IDisposable
    {
        private readonly Cursor previousCursor;

        public CursorScope() : this(Cursors.Wait)
        {
        }

        public CursorScope(Cursor cursor)
        {
            previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = cursor;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = previousCursor;
        }
    }
}
