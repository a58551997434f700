/*
 * Two database kinds: UserDb is value 0 and Set is value 1.
 */
namespace Matrix.Migrations
{
    public enum DatabaseTypeEnum
    {
        UserDb,
        Set
    }
}
