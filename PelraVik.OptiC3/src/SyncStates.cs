namespace PelraVik.OptiC3
{
  /// <summary>
  /// The camera's sync state, as the code of its SS reply; Unknown when the reply is unreadable.
  /// </summary>
  public enum SyncStates
  {
    Unknown = -1,
    Idle = 0,
    SyncedToComputer = 1,
    SyncedToImpulse = 2,
    SyncAndReadTime = 3,
    ReadTime = 4
  }
}
