namespace CommonBralavia.Interfaces
{
  /// <summary>
  /// The library's whole interface: base, FTP and version control together.
  /// </summary>
  public interface ICommonBralavia : IcwBase, IcwFtp, IcwVersionControl
  {
  }
}
