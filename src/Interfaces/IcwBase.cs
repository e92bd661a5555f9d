/*
 * Shutdown operation of CommonBralaviaWrapper, handed out by its static Base property.
 */
namespace CommonBralavia.Interfaces
{
  public interface IcwBase
  {
    uint SystemShutdown(uint ShutdownType);
  }
}
