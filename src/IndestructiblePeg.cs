/// <summary>
/// A peg that nothing destroys: orbs bounce off it without popping it, and no bomb, slime or
/// special type is ever put on it.
/// </summary>
public class IndestructiblePeg : RegularPeg
{
    public override bool ShouldPopPegOnHit()
    {
        return false;
    }

    public override bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None)
    {
        return false;
    }
}
