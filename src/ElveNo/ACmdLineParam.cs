namespace ElveNo
{
  /// <summary>
  /// Holds one command-line key and its value as strings.
  /// </summary>
  public class ACmdLineParam
  {
    public string ParamKey;
    public string ParamVal;

  } // end of ACmdLineParam class
} // end of ElveNo namespace
