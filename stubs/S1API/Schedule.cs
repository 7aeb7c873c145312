// Stands in for S1API's NPC schedules: a small working replacement of S1API, written from the
// mod's calls. The staff stand still, so a schedule here neither walks nor needs switching off.
using UnityEngine;

namespace S1API.Entities.Schedule
{
    public class NPCScheduleHandle
    {
        public void Disable() { }
    }

    public class NPCSchedulePlan
    {
        // The last two arguments are always null at the mod's calls.
        public NPCSchedulePlan WalkTo(Vector3 destination, int startTime, bool faceDestinationDirection, float withinDistance,
            bool warpIfSkipped, object unused6, object unused7) => this;
    }
}
