/*
 * FTP and release-candidate operations that CommonBralaviaWrapper forwards to native code, handed
 * out by its static Ftp property.
 */
using System;
using CommonBralavia.DataTypes;

namespace CommonBralavia.Interfaces
{
  public interface IcwFtp
  {
    int ProcessFtpSoft(ref TYPE_FTP_SOFT_PARAMS pFtpParams);

    bool NewReleaseCandidateInstalled(String Path);

    void ProcessReleaseCandidate(String path, String programToStart);
  }
}
