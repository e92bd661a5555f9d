/*
 * Runs one wrapper call chosen by the first argument and prints its result to the console. The
 * wrapper is initialized before any of its accessors is used. Main returns 1 and prints the usage
 * text when the job name is unknown or has too few arguments, and returns 0 otherwise.
 */
using System;
using System.Runtime.InteropServices;
using CommonBralavia.DataTypes;

namespace CommonBralavia.Example
{
  /// <summary>
  /// Runs one job of the wrapper, chosen by the first argument.
  /// </summary>
  static class Program
  {
    private const String Usage = "usage: version <module> | ftp <client_id> <build> <terminal_type> <repository1> <repository2>"
                               + " | installed <path> | install <path> <programToStart> | shutdown <type>";

    static Int32 Main(String[] args)
    {
      // With no arguments the job is empty, so no branch matches and the usage text is printed.
      String _job = (args.Length > 0) ? args[0] : "";

      // Initialization sets the Base, Ftp and VersionControl accessors, so it must run before any
      // branch below.
      CommonBralaviaWrapper.Initialization();

      if (_job == "version" && args.Length >= 2)
      {
        Boolean _ok = CommonBralaviaWrapper.VersionControl.IsVersionOk(args[1]);
        // The three properties hold what the IsVersionOk call just above found, so they are read
        // only after it.
        Console.WriteLine("IsVersionOk: {0}, VersionStr: {1}, ClientId: {2}, BuildId: {3}", _ok,
                          CommonBralaviaWrapper.VersionControl.VersionStr,
                          CommonBralaviaWrapper.VersionControl.ClientId,
                          CommonBralaviaWrapper.VersionControl.BuildId);
      }
      else if (_job == "ftp" && args.Length >= 6)
      {
        // Int32.Parse throws on non-numeric input, and nothing here catches it.
        TYPE_FTP_SOFT_PARAMS _params = new TYPE_FTP_SOFT_PARAMS
        {
          m_control_block = Marshal.SizeOf(typeof(TYPE_FTP_SOFT_PARAMS)),
          m_client_id = Int32.Parse(args[1]),
          m_build = Int32.Parse(args[2]),
          m_terminal_type = Int32.Parse(args[3]),
          m_repository1 = args[4],
          m_repository2 = args[5]
        };
        Console.WriteLine("ProcessFtpSoft: {0}", CommonBralaviaWrapper.Ftp.ProcessFtpSoft(ref _params));
      }
      else if (_job == "installed" && args.Length >= 2)
      {
        Console.WriteLine("NewReleaseCandidateInstalled: {0}", CommonBralaviaWrapper.Ftp.NewReleaseCandidateInstalled(args[1]));
      }
      else if (_job == "install" && args.Length >= 3)
      {
        CommonBralaviaWrapper.Ftp.ProcessReleaseCandidate(args[1], args[2]);
      }
      else if (_job == "shutdown" && args.Length >= 2)
      {
        // UInt32.Parse throws on a negative or non-numeric type.
        Console.WriteLine("SystemShutdown: {0}", CommonBralaviaWrapper.Base.SystemShutdown(UInt32.Parse(args[1])));
      }
      else
      {
        Console.WriteLine(Usage);
        return 1;
      }
      return 0;
    }
  }
}
