namespace PelraVik.OptiC3
{
  /// <summary>
  /// The camera's wireless timing network, reached through the timing link.
  /// </summary>
  public class Wtn
  {
    private readonly Timing _timing;

    public Wtn(OptiC3 opti, Timing timing)
    {
      _timing = timing;
    }

    /// <summary>Nothing sets fail-safe mode, so commands always go out.</summary>
    public bool IsFailSafeMode => false;

    /// <summary>Switches the WTN on.</summary>
    public void Initialize()
    {
      _timing.SendEncapsulated("WTN1");
    }
  }
}
