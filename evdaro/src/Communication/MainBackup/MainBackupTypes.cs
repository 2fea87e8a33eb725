/*
 * Which role a system takes in a main and backup pair, or none.
 */
namespace evdaro.Communication.MainBackup
{
    public enum MainBackupTypes
    {
        Main,
        Backup,
        None
    }
}
