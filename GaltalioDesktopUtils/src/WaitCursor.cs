/*
 * Shows the wait cursor for the span of a using block and restores the default cursor on Dispose.
 */
using System;
using System.Windows.Forms;

namespace Galtalio.Desktop.Utils
{
    public class WaitCursor : IDisposable
	{
		public WaitCursor() 
		{
			Cursor.Current = Cursors.WaitCursor;
		}

		public void Dispose()
		{
			Cursor.Current = Cursors.Default;
		}
	}
}
