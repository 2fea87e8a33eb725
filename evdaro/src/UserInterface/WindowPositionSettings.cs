/*
 * A serializable settings type with no members of its own.
 */
using System;

namespace evdaro.UserInterface
{
    [Serializable]
    public class WindowPositionSettings
    {
    }
}
