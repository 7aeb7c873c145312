/*
 * Holds one venue's built interior: a root object, its back door and sale sign, and a list of
 * interactive spots. Helpers build models, lights and blocks under Root at local positions, so
 * Root must be set before they are called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OpenForBusinessMod;

internal sealed class Room
{
    public Venue V;
    public GameObject Root;
    public GameObject BackDoor;
    public GameObject SaleSign;
    public readonly List<Spot> Spots = new List<Spot>();

    public Room(Venue v) { V = v; }

    public Vector3 L(float x, float y, float z) { return new Vector3(x, y, z); }

    public GameObject Put(string model, float x, float z, float yaw, bool solid = true, float y = 0f, float scale = 1f)
    {
        var go = Rooms.Model(model, Root.transform, new Vector3(x, y, z), yaw);
        if (go == null) return null;
        // Scale is set only when it differs from 1, so Rooms.Model's own scale stays unless
        // overridden.
        if (scale != 1f) go.transform.localScale = Vector3.one * scale;
        if (solid) Rooms.Solid(go, 0.04f);
        return go;
    }

    public void Spot(float x, float z, float r, Func<string> hint, Action use)
    {
        // The stored point is lifted to a fixed height of 1, whatever floor height the room has.
        Spots.Add(new Spot { L = new Vector3(x, 1f, z), R = r, Hint = hint, Use = use });
    }

    public Light Lamp(float x, float z, float range = 9f, float intensity = 1.6f, Color? c = null, bool model = true)
    {
        // The lamp model hangs at ceiling height V.H, and its light sits 0.9 below it; shadows are
        // turned off on the light.
        if (model) Rooms.Model("OFB_Lamp", Root.transform, new Vector3(x, V.H, z), 0f);
        var light = WoodKit.Models.AddPointLight(Root.transform, "Light", new Vector3(x, V.H - 0.9f, z),
            range, intensity, c ?? new Color(1f, 0.9f, 0.76f));
        light.shadows = LightShadows.None;
        return light;
    }

    public GameObject Block(Vector3 pos, Vector3 size, Material m, bool solid = true)
    {
        return WoodKit.Models.Prim(PrimitiveType.Cube, Root.transform, pos, size, m, null, solid);
    }
}
