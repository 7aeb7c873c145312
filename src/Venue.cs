using System;
using UnityEngine;
using S1API.Entities;
using FybCommon;
using EldeLio.Compat;

namespace OpenForBusinessMod;

/// <summary>
/// One business per venue, with its pocket reference, door, not-yet-open appearance and fitting-out
/// recipe.
/// </summary>
internal sealed class Venue
{
    public int Index;
    public string Key, Name, Building, Area, CounterName, StaffName; // StaffName = the staffer shown at the counter; null = no staffer.
    public Vector3 Pocket;        // pocket reference point
    /// <summary>
    /// Half extents around Pocket, so the room spans 2·HX east-west.
    /// </summary>
    public float HX, HZ, H;       // half-width east-west, half-depth, height
    public Vector3 FallbackDoor, FallbackOut;
    public Vector3 Door, Out;     // Door is the opening on the street wall; Out is the outward direction.
    public bool Found, InsideShop;// real map geometry / player inside

    // not-open look
    public Color Wall, Trim, Floor;
    public string FloorTile;

    public Front Biz;             // the shop's own front used as the business (null = the fabricated room)
    public MenuItem[] Menu;       // this venue's reward items
    public Action<Room> Furnish;  // the venue's fitting-out (tables, booths, counters, ...)
    public string Exit = "Leave"; // desk-exit button label
    public Vector3 StaffSpot;
    // StaffSpot is where the staffer stands when the shop is open, StaffYaw the facing.
    public float StaffYaw;
    /// <summary>
    /// 1.5 m in from the front wall at -HZ. With HZ = 4 this gives z = -2.5.
    /// </summary>
    public Vector3 EntryLocal => new Vector3(0f, 0.05f, -HZ + 1.5f);
    public Vector3 ExitLocal => new Vector3(0f, 1.1f, -HZ + 0.15f);

    /// <summary>
    /// Offsets are added to Pocket without rotation, so local axes are world axes.
    /// </summary>
    public Vector3 W(Vector3 local) => Pocket + local;
    public Vector3 W(float x, float y, float z) => Pocket + new Vector3(x, y, z);
    /// <summary>
    /// 1.6 m out from the door along Out, lifted 0.1 m.
    /// </summary>
    public Vector3 Outside => Door + Out * 1.6f + Vector3.up * 0.1f;
    /// <summary>Far wall of the room: HZ, or HZ plus the front's depth when the front isn't the whole room.</summary>
    public float BackZ => (Biz == null || Biz.WholeRoom) ? HZ : HZ + Biz.Depth;
    /// <summary>Strict interior test.</summary>
    public bool InsideRoom(Vector3 p)
    {
        Vector3 d = p - Pocket;
        // 0.4 m margin on each side. With HX = 3, |x| must be under 3.4.
        return Mathf.Abs(d.x) < HX + 0.4f && d.z > -HZ - 0.4f && d.z < BackZ + 0.4f && d.y > -2.5f && d.y < H + 1f;
    }
    public bool Contains(Vector3 p)
    {
        Vector3 d = p - Pocket;
        // A much looser box than InsideRoom: 8 m each way horizontally, 15 m below and H + 10 m
        // above.
        return Mathf.Abs(d.x) < HX + 8f && d.z > -HZ - 8f && d.z < BackZ + 8f
               && d.y > -15f && d.y < H + 10f;
    }
}
