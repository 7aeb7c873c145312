/*
 * Each staffer is its own NPC type whose fixed Slot indexes Staff.Defs. ConfigurePrefab reads that
 * entry to set identity, spawn point, avatar look and a schedule that walks to the spawn spot.
 * OnCreated then hands the live NPC to Staff.Register under the same slot, so Staff can show, hide
 * and hold it.
 */
using S1API;
using S1API.Entities;
using S1API.Entities.Schedule;
using UnityEngine;

namespace OpenForBusinessMod;

/// <summary>One staffer per venue (Staff.Defs), each its own NPC type.</summary>
public sealed class StaffDex : StaffNpc { internal override int Slot => 0; }
/// <summary>
/// Slot must equal the entry's position in Staff.Defs, because Staff matches a venue to its Defs
/// index and then reads People at that same index.
/// </summary>
public sealed class StaffGino : StaffNpc { internal override int Slot => 1; }
public sealed class StaffDarlene : StaffNpc { internal override int Slot => 2; }
public sealed class StaffEarl : StaffNpc { internal override int Slot => 3; }
public sealed class StaffBud : StaffNpc { internal override int Slot => 4; }

/// <summary>A clerk dressed and placed from Staff.Defs. Registered with Staff on OnCreated.</summary>
public abstract class StaffNpc : NPC
{
    internal abstract int Slot { get; }
    internal StaffDef Def => Staff.Defs[Slot];

    public override bool IsPhysical => true;

    protected override void ConfigurePrefab(NPCPrefabBuilder builder)
    {
        StaffDef d = Def;
        builder.WithIdentity(d.Id, d.First, d.Last).WithSpawnPosition(d.Spawn).WithAppearanceDefaults(av =>
        {
            av.Gender = d.Gender;
            av.Height = d.Height;
            av.Weight = d.Weight;
            av.SkinColor = d.Skin;
            // Eyelids take the skin colour so they blend into the face.
            av.LeftEyeLidColor = d.Skin;
            av.RightEyeLidColor = d.Skin;
            av.HairPath = d.Hair;
            av.HairColor = d.HairColor;
            av.WithFaceLayer(d.Face, Color.black);
            // Facial hair is tinted with the hair colour, and a null path skips the layer.
            if (d.FacialHair != null) av.WithFaceLayer(d.FacialHair, d.HairColor);
            av.WithBodyLayer(d.Top, d.TopColor);
            av.WithBodyLayer(d.Bottom, d.BottomColor);
            av.WithAccessoryLayer(d.Shoes, d.ShoeColor);
            if (d.Hat != null) av.WithAccessoryLayer(d.Hat, d.HatColor);
            if (d.Extra != null) av.WithAccessoryLayer(d.Extra, d.ExtraColor);
        }).WithSchedule(plan => plan.WalkTo(d.Spawn, 700, true, 1f, false, null, null)); // stand on the spawn spot
    }

    protected override void OnCreated()
    {
        base.OnCreated();
        // Register silently ignores slots outside 0 to 15.
        Staff.Register(this, Slot);
        // Disable the game's own schedule control.
        try { Schedule.Disable(); } catch { }
    }
}
