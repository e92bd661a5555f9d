/*
 * Tests the wrapper through the current working folder. Each test writes its input files or
 * folders there, calls one accessor, then checks the files the call left behind. The constructor
 * runs Initialization before every test, because xunit creates a new class instance for each test.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using CommonBralavia.DataTypes;
using Xunit;

namespace CommonBralavia.Tests
{
  /// <summary>
  /// One class, so that xunit runs these one after another: they share the current folder and the
  /// one static wrapper, with the native stand-in from stubs/ behind it.
  /// </summary>
  public class CommonBralaviaWrapperTests
  {
    public CommonBralaviaWrapperTests()
    {
      CommonBralaviaWrapper.Initialization();
    }

    [Fact]
    public void Initialization_PlacesThe64BitBuildAndSetsTheAccessors()
    {
      // After Initialization, the file under the AnyCPU name has the same bytes as the 64-bit
      // build.
      Assert.Equal(File.ReadAllBytes("CommonBralavia64.dll"), File.ReadAllBytes("CommonBralaviaAnyCPU.dll"));
      Assert.NotNull(CommonBralaviaWrapper.Wrapper);
      // All three accessors return the same object, so that one object serves every interface.
      Assert.Same(CommonBralaviaWrapper.Wrapper, CommonBralaviaWrapper.Base);
      Assert.Same(CommonBralaviaWrapper.Wrapper, CommonBralaviaWrapper.Ftp);
      Assert.Same(CommonBralaviaWrapper.Wrapper, CommonBralaviaWrapper.VersionControl);
    }

    [Fact]
    public void IsVersionOk_ReadsTheModuleFileAndChecksIt()
    {
      // The module name maps to a file named "<name>.about" with key=value lines. The second file
      // differs mainly in build=0, which makes its check fail.
      File.WriteAllText("GoodModule.about", "version=2.5.1\ncompany_name=Test\nclient_id=42\nbuild=1234\n");
      File.WriteAllText("NoBuildModule.about", "version=2.5.1\nclient_id=42\nbuild=0\n");

      Assert.True(CommonBralaviaWrapper.VersionControl.IsVersionOk("GoodModule"));
      Assert.Equal("2.5.1", CommonBralaviaWrapper.VersionControl.VersionStr);
      Assert.Equal(42, CommonBralaviaWrapper.VersionControl.ClientId);
      Assert.Equal(1234, CommonBralaviaWrapper.VersionControl.BuildId);

      Assert.False(CommonBralaviaWrapper.VersionControl.IsVersionOk("NoBuildModule"));

      Assert.False(CommonBralaviaWrapper.VersionControl.IsVersionOk("MissingModule"));
      // A failed lookup resets VersionStr, so a value from the earlier good check does not carry
      // over.
      Assert.Equal("Version (?)", CommonBralaviaWrapper.VersionControl.VersionStr);
    }

    [Fact]
    public void ProcessFtpSoft_FetchesABuildHeldOnlyByTheSecondRepository()
    {
      String _repository1 = Path.GetFullPath("Repository1");
      String _repository2 = Path.GetFullPath("Repository2");
      // A build is looked up as repository/client/terminal/build, here 7/3/99. Repository1 is
      // created empty, so the lookup has to go on to Repository2.
      String _build = Path.Combine(_repository2, "7", "3", "99");
      Directory.CreateDirectory(_repository1);
      Directory.CreateDirectory(_build);
      File.WriteAllText(Path.Combine(_build, "Fetched.txt"), "soft");
      // Removing ReleaseCandidate first ensures the assertion below reads a file copied by this
      // call.
      if (Directory.Exists("ReleaseCandidate"))
      {
        Directory.Delete("ReleaseCandidate", true);
      }

      TYPE_FTP_SOFT_PARAMS _params = new TYPE_FTP_SOFT_PARAMS
      {
        m_control_block = Marshal.SizeOf(typeof(TYPE_FTP_SOFT_PARAMS)),
        m_client_id = 7,
        m_terminal_type = 3,
        m_build = 99,
        m_repository1 = _repository1,
        m_repository2 = _repository2
      };

      // 0 is the success code.
      Assert.Equal(0, CommonBralaviaWrapper.Ftp.ProcessFtpSoft(ref _params));
      Assert.Equal("soft", File.ReadAllText(Path.Combine("ReleaseCandidate", "Fetched.txt")));
    }

    [Fact]
    public void ProcessReleaseCandidate_MovesTheFilesHereAndStartsTheProgram()
    {
      String _candidate = Path.GetFullPath("Candidate");
      Directory.CreateDirectory(_candidate);
      File.WriteAllText(Path.Combine(_candidate, "Installed.txt"), "new");
      // Clears files left by an earlier run; File.Delete does not throw when the file is missing.
      File.Delete("Installed.txt");
      File.Delete("Started.txt");

      // True while the candidate folder still holds files. After the move it is empty, so the same
      // call returns false.
      Assert.True(CommonBralaviaWrapper.Ftp.NewReleaseCandidateInstalled(_candidate));
      // The program string runs as a command line, which writes Started.txt.
      CommonBralaviaWrapper.Ftp.ProcessReleaseCandidate(_candidate, "echo started > Started.txt");

      Assert.Equal("new", File.ReadAllText("Installed.txt"));
      Assert.Empty(Directory.GetFiles(_candidate));
      Assert.False(CommonBralaviaWrapper.Ftp.NewReleaseCandidateInstalled(_candidate));
      // The program is started without waiting for it, so the test polls for its output for up to
      // 10 seconds.
      Assert.True(SpinWait.SpinUntil(() => File.Exists("Started.txt"), 10000));
    }

    [Fact]
    public void SystemShutdown_RecordsTheType()
    {
      File.Delete("SystemShutdown.log");

      // 0 is the success code, and the type is written as text to SystemShutdown.log.
      Assert.Equal(0u, CommonBralaviaWrapper.Base.SystemShutdown(5));
      // Trim removes any trailing newline after the written number.
      Assert.Equal("5", File.ReadAllText("SystemShutdown.log").Trim());
    }
  }
}
