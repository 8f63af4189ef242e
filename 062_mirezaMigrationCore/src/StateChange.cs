/*
 * Declares a callback that receives a UserStatistics object and returns nothing.
 */
namespace mireza.Migration.Core
{
    public delegate void StateChange(UserStatistics stats);
}
