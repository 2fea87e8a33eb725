/*
 * Image orientations: normal, rotated, mirrored, or rotated and mirrored.
 */
namespace PelraVik.OptiC3
{
  public enum Rotations
  {
    Normal,
    Rotate,
    Mirror,
    RotateMirror
  }
}
