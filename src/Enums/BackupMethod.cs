/*
 * Backup schedule choice numbered from 1: Minutely is 2, Daily 3, Weekly 4, and the default 0 is
 * no member.
 */
namespace SelraNor.Enums
{
    public enum BackupMethod
    {
        None = 1,
        Minutely,
        Daily,
        Weekly
    }
}
