/*
 * Holds one failure from a worker thread. The message defaults to "N/A", the thread number to 0
 * and the exception to null, and ToString renders "thread: message", for example "3: timeout".
 */
using System;
namespace iMiniArchiver.DirectoryArchiving
{
	/// <summary>
	/// ListExceptionHolder holds error information for threaded exception.
	/// </summary>
	internal class ListExceptionHolder
	{
		internal string Message
		{
			get { return _message; }
			set { _message = value; }
		}

		internal int Thread
		{
			get { return _thread; }
			set { _thread = value; }
		}

		internal Exception Error
		{
			get { return _error; }
			set { _error = value; }
		}

		public override string ToString()
		{
			return string.Format("{0}: {1}", _thread, _message);
		}

		private string _message = "N/A";
		private int _thread = 0;
		private Exception _error = null;
	}
}
