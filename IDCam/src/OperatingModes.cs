/*
 * Operating modes of the program; Default is its only member.
 */
namespace IDCam
{
    public enum OperatingModes
    {
        Default
    }
}
