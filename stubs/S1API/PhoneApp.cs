// Stands in for S1API's phone apps: a small working replacement of S1API, written from the
// mod's calls. Each concrete app is made once; the host opens and closes it.
using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;

namespace S1API.PhoneApp
{
    public abstract class PhoneApp
    {
        private static readonly List<PhoneApp> Made = new List<PhoneApp>();
        private static readonly HashSet<Type> MadeTypes = new HashSet<Type>();
        private bool _open;

        protected abstract string AppName { get; }
        protected abstract string AppTitle { get; }
        protected abstract string IconLabel { get; }
        protected abstract string IconFileName { get; }
        protected virtual Sprite IconSprite => null;

        protected virtual void OnCreated() { }
        protected abstract void OnCreatedUI(GameObject container);

        public bool IsOpen() => _open;

        // host: every app made so far.
        public static IReadOnlyList<PhoneApp> All => Made;
        // host: the app's title, its home-screen icon and the object its screen is built in.
        public string Title => AppTitle;
        public Sprite Icon { get; private set; }
        public GameObject Container { get; private set; }

        // host: opens or closes the app's screen.
        public void SetOpen(bool open)
        {
            _open = open;
            if (Container != null) Container.SetActive(open);
        }

        // host: makes each concrete app not made yet (once per process) and builds its screen.
        public static void CreateAll()
        {
            var log = new MelonLogger.Instance("S1API");
            foreach (var type in Entities.NPC.ConcreteSubclasses(typeof(PhoneApp)))
            {
                if (!MadeTypes.Add(type)) continue;
                try
                {
                    var app = (PhoneApp)Activator.CreateInstance(type, true);
                    Made.Add(app);
                    app.OnCreated();
                    app.Icon = app.IconSprite;
                    app.Container = new GameObject(app.AppName);
                    app.Container.AddComponent<RectTransform>();
                    app.Container.SetActive(false);
                    app.OnCreatedUI(app.Container);
                }
                catch (Exception e) { log.Error("couldn't create app " + type.FullName + ": " + e.Message); }
            }
        }
    }
}
