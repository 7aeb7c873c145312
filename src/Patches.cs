/*
 * Hooks a PlayerData constructor with a Harmony postfix, so each newly built PlayerData is passed
 * to Doors.FixSaved; if the constructor isn't found, a warning is logged and saves go untouched.
 */
using System;
using HarmonyLib;
using Il2CppScheduleOne.Persistence.Datas;
using UnityEngine;

namespace OpenForBusinessMod;

internal static class Patches
{
    public static void Apply(Harmony h)
    {
        try
        {
            var ctor = AccessTools.Constructor(typeof(PlayerData),
                new[] { typeof(string), typeof(Vector3), typeof(float), typeof(bool) });
            if (ctor == null) throw new MissingMethodException("PlayerData(string, Vector3, float, bool)");
            h.Patch(ctor, postfix: new HarmonyMethod(typeof(Patches), nameof(SavedPlayer)));
        }
        catch (Exception ex)
        {
            OfbCore.Log?.Warning($"Open For Business: couldn't look after saves ({ex.Message}). Step outside before you save.");
        }
    }

    private static void SavedPlayer(PlayerData __instance)
    {
        // Exceptions are swallowed so a problem here can't break building the save data.
        try { Doors.FixSaved(__instance); } catch { }
    }
}
