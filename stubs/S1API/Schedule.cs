// Stands in for S1API's NPC schedules: a small working replacement of S1API, written from the
// mod's calls. The plan records its steps; the handle can switch the schedule off.
using System.Collections.Generic;
using UnityEngine;

namespace S1API.Entities.Schedule
{
    public class NPCScheduleHandle
    {
        public bool Enabled { get; private set; } = true; // host: read

        public void Disable() => Enabled = false;
    }

    public class NPCSchedulePlan
    {
        // host: one recorded step.
        public sealed class Walk
        {
            public Vector3 Destination;
            public int StartTime;
            public bool FaceDestinationDirection;
            public float WithinDistance;
            public bool WarpIfSkipped;
        }

        public List<Walk> Steps { get; } = new List<Walk>(); // host: read

        // The last two arguments are always null at the mod's calls.
        public NPCSchedulePlan WalkTo(Vector3 destination, int startTime, bool faceDestinationDirection, float withinDistance,
            bool warpIfSkipped, object unused6, object unused7)
        {
            Steps.Add(new Walk
            {
                Destination = destination, StartTime = startTime, FaceDestinationDirection = faceDestinationDirection,
                WithinDistance = withinDistance, WarpIfSkipped = warpIfSkipped,
            });
            return this;
        }
    }
}
