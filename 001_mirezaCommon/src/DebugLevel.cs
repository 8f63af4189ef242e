/*
 * Logging verbosity levels, where each higher number adds more detail.
 */
namespace mireza.Common {
  public enum DebugLevel {
    Off = 0,
    Error = 1,
    Warning = 2,
    Information = 3,
    Debug = 4,
    Trace = 5
  }
}
