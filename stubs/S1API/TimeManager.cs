// Stands in for S1API's game clock: a small working replacement of S1API, written from the
// mod's calls.
namespace S1API.GameTime
{
    public static class TimeManager
    {
        // host: minutes since day 0 at 00:00; a new save starts on day 0 at 07:00.
        public static int TotalMinutes { get; set; } = 420;

        public static int ElapsedDays => TotalMinutes / 1440;
        // The time of day as hhmm.
        public static int CurrentTime => TotalMinutes % 1440 / 60 * 100 + TotalMinutes % 60;

        public static int GetMinutesFrom24HourTime(int hhmm) => hhmm / 100 * 60 + hhmm % 100;
    }
}
