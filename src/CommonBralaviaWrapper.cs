/*
 * Exposes the native library's shutdown, FTP, release-candidate and version-check functions
 * through one shared instance created by Initialization. Initialization first runs
 * CommonBralaviaManager.SetRightDll for msvcr120.dll and then for the library itself. This puts
 * the bitness-matched copies under the names that DllImport loads, and only then are the instance
 * and the initialized flag set. Each instance method that calls native code checks that flag and
 * returns a fixed failure value or does nothing when it is unset. The static Base, Ftp and
 * VersionControl properties hand out the same instance, typed by interface.
 */
using System;
using System.Runtime.InteropServices;
using CommonBralavia.DataTypes;
using CommonBralavia.Interfaces;

namespace CommonBralavia
{
  public class CommonBralaviaWrapper : IcwBase, IcwFtp, IcwVersionControl, ICommonBralavia
  {
    /// <summary>
    /// Filled by IsVersionOk and read by VersionStr, ClientId and BuildId; before the first check
    /// those return null or 0.
    /// </summary>
    private TYPE_MODULE_ABOUT            _moduleAbout;
    private const string                 DllName = "CommonBralaviaAnyCPU.dll";

    private static bool                  _initialized = false;
    private static CommonBralaviaWrapper    _wrapper = null;

    #region "DLL IMPORTS"

    /// <summary>
    /// Native entry points bind on their first call, so the file named by DllName must already be
    /// in place before any of these externs run.
    /// </summary>
    [DllImport(DllName, EntryPoint = "Common_SystemShutdown", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint Common_SystemShutdown(uint ShutdownType);
 
    [DllImport(DllName, EntryPoint = "Common_ProcessFtpSoft", CallingConvention = CallingConvention.Cdecl)]
    private static extern int Common_ProcessFtpSoft(ref TYPE_FTP_SOFT_PARAMS pFtpParams);

    [DllImport(DllName, EntryPoint="Common_NewReleaseCandidateInstalled", CallingConvention = CallingConvention.Cdecl)]
    private static extern Boolean Common_NewReleaseCandidateInstalled(String Path);

    [DllImport(DllName, EntryPoint = "Common_ProcessReleaseCandidate", CallingConvention = CallingConvention.Cdecl)]
    private static extern Boolean Common_ProcessReleaseCandidate(String path, String programToStart);

    [DllImport(DllName, EntryPoint = "CommonBase_VersionGetModuleVersion", CallingConvention = CallingConvention.Cdecl)]
    private static extern int CommonBase_VersionGetModuleVersion(String ModuleName, ref TYPE_MODULE_ABOUT pModuleAbout);

    [DllImport(DllName, EntryPoint = "CommonBase_VersionCheckModuleVersion", CallingConvention = CallingConvention.Cdecl)]
    private static extern int CommonBase_VersionCheckModuleVersion(string ModuleName, ref TYPE_MODULE_ABOUT pModuleAbout);

    #endregion

    #region "BASE"
    public uint SystemShutdown(uint ShutdownType)
    {
      if (_initialized) 
      {
        return Common_SystemShutdown(ShutdownType);
      }
      // Returned without touching native code when Initialization has not run.
      return 0x00000001;
    }
    #endregion

    #region "FTP"
    public int ProcessFtpSoft(ref TYPE_FTP_SOFT_PARAMS pFtpParams)
    {
      if (_initialized)
      {
        return Common_ProcessFtpSoft(ref pFtpParams);
      }
      return -1;
    }

    public bool NewReleaseCandidateInstalled(String Path)
    {
      // Short-circuits to false before initialization, so the native function is never called.
      return _initialized && Common_NewReleaseCandidateInstalled(Path);
    }

    public void ProcessReleaseCandidate(String path, String programToStart)
    {
      if (_initialized) 
      {
        // The native Boolean result is discarded.
        Common_ProcessReleaseCandidate(path, programToStart);
      }
    }
    #endregion

    #region "VERSION CONTROL"
    public String VersionStr
    {
      get { return _moduleAbout.m_version; }
    }

    public Int32 ClientId
    {
      get { return _moduleAbout.m_client_id; }
    }

    public Int32 BuildId
    {
      get { return _moduleAbout.m_build; }
    }

    public Boolean IsVersionOk(String ModuleName)
    {
      int _rc;

      if (!_initialized)
      {
        return false;
      }

      // The IN size field gives the native side the marshalled struct size: five Int32 fields plus
      // 19, 131 and 131 UTF-16 characters, padded to the struct's alignment. The placeholders and
      // zeros reset any values left from an earlier check.
      _moduleAbout.m_control_block = Marshal.SizeOf(typeof(TYPE_MODULE_ABOUT));
      _moduleAbout.m_version = "Version (?)";
      _moduleAbout.m_company_name = "Company (?)";
      _moduleAbout.m_copyright = "Copyright (?)";
      _moduleAbout.m_client_id = 0;
      _moduleAbout.m_build = 0;
      _moduleAbout.m_database_common_build = 0;
      _moduleAbout.m_database_client_build = 0;

      // Both native calls get the same struct by reference, and the check runs only after the get
      // call returns 0; a nonzero code from either call yields false.
      _rc = CommonBase_VersionGetModuleVersion(ModuleName, ref _moduleAbout);
      if (_rc != 0)
      {
        return false;
      }

      _rc = CommonBase_VersionCheckModuleVersion(ModuleName, ref _moduleAbout);
      if (_rc != 0)
      {
        return false;
      }

      return true;
    }
    #endregion

    #region "General wrapper functions"
    public static CommonBralaviaWrapper Wrapper
    {
      // Null until Initialization has run, and the same holds for Base, Ftp and VersionControl.
      get { return _wrapper; }
    }

    public static IcwBase Base
    {
      get { return _wrapper; }
    }      

    public static IcwFtp Ftp
    {
      get { return _wrapper; }
    }

    public static IcwVersionControl VersionControl
    {
      get { return _wrapper; }
    }

    public static void Initialization()
    {
      // Repeated calls return at once, so the DLL files are checked and copied only on the first
      // call.
      if (_initialized) 
      {
        return;
      }

      CommonBralaviaManager.SetRightDll("msvcr120.dll",
                                      "msvcr120_32.dll",
                                      "msvcr120_64.dll");

      CommonBralaviaManager.SetRightDll(DllName,
                                    "CommonBralavia32.dll",
                                    "CommonBralavia64.dll");

      _wrapper = new CommonBralaviaWrapper();
      _initialized = true;
    }
    #endregion
  }
}
