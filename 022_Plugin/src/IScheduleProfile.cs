/*
 * Profile contract that gives the DateTime of the profile's next scheduled run.
 */
namespace Plugin
{
    using System;

    public interface IScheduleProfile
    {
        DateTime NextScheduleTime();
    }
}
