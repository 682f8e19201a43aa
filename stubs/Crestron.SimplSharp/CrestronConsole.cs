// Stand-in for Crestron's SimplSharp library, which no registry serves and only a Crestron processor runs:
// the console prints to standard output, and a control system command is answered from CRESTRON_<COMMAND>.
using System;

namespace Crestron.SimplSharp
{
  public static class CrestronConsole
  {
    public static void PrintLine(string message)
    {
      Console.WriteLine(message);
    }
    public static bool SendControlSystemCommand(string command, ref string response)
    {
      response = Environment.GetEnvironmentVariable("CRESTRON_" + command.ToUpperInvariant()) ?? string.Empty;
      return response != string.Empty;
    }
  }
}
