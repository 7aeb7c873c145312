// Stands in for MelonLoader's mod base and its MelonInfo attribute: a small working replacement
// of MelonLoader, written from the mod's calls.
using System;
using System.Reflection;
using HarmonyLib;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
        }

        public Type SystemType { get; }
        public string Name { get; }
    }

    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; private set; }
        public Harmony HarmonyInstance { get; private set; }

        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnFixedUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnGUI() { }

        // host: finds the assembly's MelonInfo, creates the mod and gives it its logger and
        // Harmony instance (null when the assembly has no MelonInfo). OnInitializeMelon is the host's to call.
        public static MelonMod Load(Assembly asm)
        {
            var info = asm.GetCustomAttribute<MelonInfoAttribute>();
            if (info == null || info.SystemType == null || !typeof(MelonMod).IsAssignableFrom(info.SystemType)) return null;
            var mod = (MelonMod)Activator.CreateInstance(info.SystemType, true);
            mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            mod.HarmonyInstance = new Harmony(asm.GetName().Name);
            return mod;
        }
    }
}
