/*
 * Places the native DLL build that matches the running process's bitness under a generic file name
 * in the current directory. SetRightDll caches the process bitness and builds the source and
 * destination paths. It overwrites the destination when the file is missing, built for another
 * machine type, or has a different creation time than the source. DllArchitecture reads the
 * machine type straight from the PE header of the file on disk.
 */
using System;
using System.IO;

namespace CommonBralavia
{
  static class CommonBralaviaManager
  {
    private enum DllArchitectures
    {
      Unknown,
      x86,
      x64
    };

    const int IMAGE_FILE_MACHINE_I386 = 0x0000014c;
    const int IMAGE_FILE_MACHINE_AMD64 = 0x00008664;
    const int IMAGE_FILE_MACHINE_IA64 = 0x00000200;
    /// <summary>
    /// Cached process bitness; it starts as Unknown, the enum default, and is filled on the first
    /// SetRightDll call.
    /// </summary>
    static DllArchitectures _dllArchitecture;

    static bool SameReleaseVersion(String genericDllName, String relatedDllName)
    {
      FileInfo _destinationFile;
      FileInfo _sourceFile;

      _destinationFile = new FileInfo(genericDllName);
      _sourceFile = new FileInfo(relatedDllName);
      
      // Only creation timestamps are compared; file contents and version resources are never read.
      return _destinationFile.CreationTime.Equals(_sourceFile.CreationTime);
    }

    private static DllArchitectures SystemArchitecture()
    {
      // Pointer size gives the bitness of the current process, not of the OS, so a 32-bit process
      // on 64-bit Windows gets x86.
      switch (IntPtr.Size)
      {
        case 4:
          return DllArchitectures.x86;
        case 8:
          return DllArchitectures.x64;
        default:
          return DllArchitectures.Unknown;
      }
    }

    private static DllArchitectures DllArchitecture(String dllName)
    {
      if (!DllExists(dllName))
      {
        return DllArchitectures.Unknown;
      }
      FileStream fs = new FileStream(dllName, FileMode.Open, FileAccess.Read);

      byte[] data = new byte[4];

      try
      { 
        //dos header is 64 bytes, last element, long (4 bytes) is the address of the PE header
        fs.Seek(60, SeekOrigin.Begin);

        if (fs.Read(data, 0, 4) == 4)
        {
          // The value read at offset 60 is the file offset of the PE signature; adding 4 skips the
          // four signature bytes, so the next two bytes are the COFF machine field.
          fs.Seek(BitConverter.ToUInt32(data, 0) + 4, SeekOrigin.Begin);
  
          byte[] machineBytes = new byte[2];
          if (fs.Read(machineBytes, 0, 2) == 2)
          {
            int machine = BitConverter.ToUInt16(machineBytes, 0);
            // IA64 is treated as x64, so such a file counts as matching a 64-bit process.
            if (machine == IMAGE_FILE_MACHINE_AMD64 || machine == IMAGE_FILE_MACHINE_IA64)
            {
              return DllArchitectures.x64;
            } 
            if (machine == IMAGE_FILE_MACHINE_I386)
            {
              return DllArchitectures.x86;
            }
          }
        }
  
      }
      finally
      {
        fs.Dispose();
      }
      return DllArchitectures.Unknown;
    }

    private static bool DllExists(String dllName)
    {
      return File.Exists(dllName);
    }

    public static void SetRightDll(String genericDllName, String dllNameFor32bits, String dllNameFor64bits)
    {

      if (_dllArchitecture == DllArchitectures.Unknown)
      {
        _dllArchitecture = SystemArchitecture();
      }

      String _currentDirectory;
      String _sourceDllName, _destinationDllName;

      _currentDirectory = Directory.GetCurrentDirectory();
      if (!(_currentDirectory.EndsWith(Path.DirectorySeparatorChar)))
      {
        _currentDirectory = _currentDirectory.TrimEnd() + Path.DirectorySeparatorChar;
      }

      // For example, in a 64-bit process the call for the main DLL picks CommonBralavia64.dll as
      // source and CommonBralaviaAnyCPU.dll as destination, both in the current directory.
      _sourceDllName = _currentDirectory + ((_dllArchitecture == DllArchitectures.x64) ? dllNameFor64bits : dllNameFor32bits);
      _destinationDllName = _currentDirectory + genericDllName;

      // The checks short-circuit: a missing destination is copied without being opened, and a
      // destination whose machine type can't be read counts as Unknown, which never equals x86 or
      // x64.
      if (!DllExists(_destinationDllName) || DllArchitecture(_destinationDllName) != _dllArchitecture || !(SameReleaseVersion(_destinationDllName, _sourceDllName)))
      {
        if (DllExists(_sourceDllName))
        {
          try
          {
            // Any copy failure is swallowed, and the existing destination, if there is one, is
            // left as it is.
            File.Copy(_sourceDllName, _destinationDllName, true);
          }
          catch { }
        }
      }
    }

  }
}
