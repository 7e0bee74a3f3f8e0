namespace PellaLor.Enterprise.Windows
{
  using System;
  using System.Collections.Specialized;

  /// <summary>
  /// A ClassObject that stores Command-line parameters
  /// </summary>
  public class CommandArgs
  {
    // Variables
    private StringDictionary _args = new StringDictionary();
    private string[] _originalArgs = null;
    private string _helpMsg = "";

    // Constructor
    /// <summary>
    /// Constructor with a string array that holds all the Command-Line parameters
    /// </summary>
    /// <param name="args">the string array that holds all the Command-Line parameters</param>
    public CommandArgs(string[] args)
    {
      Initialize(args, "");
    }

    /// <summary>
    /// Constructor with a string array that holds all the Command-Line parameters and a Help message
    /// </summary>
    /// <param name="args">a string array that holds all the Command-Line parameters</param>
    /// <param name="helpMsg">a Help message to show</param>
    public CommandArgs(string[] args, string helpMsg)
    {
      Initialize(args, helpMsg);
    }

    // Methods
    private void Initialize(string[] args, string helpMsg)
    {
      // A null help message is stored as an empty string, so GetHelpMessage never returns null.
      this._helpMsg = helpMsg != null ? helpMsg : "";

      // keep reference to the original arguments for access to the 'code' property
      _originalArgs = args;

      // Each argument becomes one entry. A repeated switch overwrites the earlier one, so the last
      // occurrence wins.
      for (int count = 0; count < _originalArgs.Length; count++)
      {
        string key = _originalArgs[count];

        // remove known command line indicators from string and get key
        if (key[0] == '/' || key[0] == '-')
        {
          // Only one leading '/' or '-' is removed, so "--x" is stored under the key "-x".
          key = key.Substring(1);
        }

        string value = null;
        // The split is at the first '=', so "/out=a=b" gives key "out" and value "a=b". A switch
        // without '=' is stored with a null value.
        int index = key.IndexOf('=');
        if (index != -1)
        {
          value = key.Substring(index + 1);
          key = key.Substring(0, index);
        }

        // store key/value pair in StringDictionary
        _args[key] = value;
      } // for(...)
    } // Initialize()


    /// <summary>
    /// Returns a help message
    /// </summary>
    /// <returns>a Help message</returns>
    public string GetHelpMessage()
    {
      return _helpMsg;
    } // GetHelpMessage()


    // Public methods
    /// <summary>
    /// Returns a String object at the specified index position in the array
    /// </summary>
    /// <param name="idx">Index position of a String object in the array</param>
    /// <returns>the string in the array</returns>
    public string GetArgument(int idx)
    {
      // This indexes the raw arguments with prefixes and values intact. Count counts distinct
      // keys, so it is not a bound for idx.
      return _originalArgs[idx];
    } // GetArgument(...)


    /// <summary>
    /// Determines whether a specified key is in the collection.
    /// Treats keys/aliases as case insensitive.
    /// Return false if key is null or empty.
    /// </summary>
    /// <param name="key">The key/alias to locate</param>
    /// <returns>true if the key exists, false otherwise</returns>
    public bool GetArgument(string key)
    {
      string tmp = key;
      string _tmp = null;
      return GetArgument(tmp, out _tmp);
    }


    /// <summary>
    /// Determines whether a specified key is in the collection.
    /// Treats keys/aliases as case insensitive.
    /// Return false if key is null or empty.
    /// </summary>
    /// <param name="key">The key/alias to locate</param>
    /// <param name="value">The out value for the key. Returns null if not found.</param>
    /// <returns>true if the key exists, false otherwise</returns>
    public bool GetArgument(string key, out string value)
    {
      // remove known command line indicators from string and get key
      if (key[0] == '/' || key[0] == '-')
      {
        // This strips the prefix the same way Initialize does, so "/x", "-x" and "x" find the same
        // entry.
        key = key.Substring(1);
      }

      // StringDictionary keys are case insensitive. ContainsKey is needed because a switch given
      // without '=' is present but holds a null value.
      bool returnVal = _args.ContainsKey(key);
      value = null;
      if (returnVal)
        value = _args[key];

      return returnVal;
    } // GetArgument(...)


    /// <summary>
    /// Gets the number of parameters from the Command Line
    /// </summary>
    public int Count
    {
      get { return _args.Count; }
    } // Count
  } // class CommandArgs
} // namespace PellaLor.Enterprise.Windows
