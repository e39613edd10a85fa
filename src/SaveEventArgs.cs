namespace iMiniArchiver
{
	using System;

	public class SaveEventArgs : EventArgs
	{
    // Store the linkfile url.
    private string _linkFileName;
    
    // Constructor.
    public SaveEventArgs(string linkFileName)
    {
      // Empty when the source file did not exist.
      _linkFileName = linkFileName;
    }
    
    // The LinkFileName property.
    public string LinkFileName
    {
      get 
      {
        return _linkFileName;
      }
    }
	}

	public class ReadEventArgs : EventArgs
	{
    // Store the read result.
    private bool _successful;

    // Constructor.
    public ReadEventArgs(bool successful)
    {
      // False when the CSC ID was invalid or an error was shown.
      _successful = successful;
    }

    // The Successful property.
    public bool Successful
    {
      get
      {
        return _successful;
      }
    }
	}
}
