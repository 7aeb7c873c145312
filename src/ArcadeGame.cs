using UnityEngine;

namespace OpenForBusinessMod;

/// <summary>
/// One arcade game: its name, what a go costs, its kind (0 the Lucky Lights wheel, 1 Stop the
/// Clock, 2 the claw) and the colour its screen is drawn in.
/// </summary>
internal sealed class ArcadeGame
{
    public string Name;
    public float Cost;
    public int Kind;
    public Color Color;
}
