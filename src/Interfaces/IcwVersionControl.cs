/*
 * Version check plus read-only values that CommonBralaviaWrapper fills from its last IsVersionOk
 * call.
 */
using System;
using CommonBralavia.DataTypes;

namespace CommonBralavia.Interfaces
{
  public interface IcwVersionControl
  {
    String VersionStr { get; }

    Int32 ClientId { get; }

    Int32 BuildId { get; }

    Boolean IsVersionOk(String ModuleName);
  }
}
