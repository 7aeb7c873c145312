// Stands in for S1API's map markers: a small working replacement of S1API, written from the
// mod's calls.
using System.Collections.Generic;
using UnityEngine;

namespace S1API.Map
{
    public class MapPOI
    {
        private static readonly List<MapPOI> Shown = new List<MapPOI>();

        // host: the markers on the map.
        public static IReadOnlyList<MapPOI> All => Shown;

        internal MapPOI(string id, string label, Vector3 position)
        {
            Id = id;
            Label = label;
            Position = position;
            Shown.Add(this);
        }

        // host: read.
        public string Id { get; }
        public string Label { get; }
        public Vector3 Position { get; }

        public void Remove() => Shown.Remove(this);
    }

    public class MapPOIBuilder
    {
        private readonly string _id;
        private string _label;
        private Vector3 _position;

        public MapPOIBuilder(string id) { _id = id; }

        public MapPOIBuilder WithLabel(string label) { _label = label; return this; }
        public MapPOIBuilder WithPosition(Vector3 position) { _position = position; return this; }
        public MapPOI Build() => new MapPOI(_id, _label, _position);
    }
}
