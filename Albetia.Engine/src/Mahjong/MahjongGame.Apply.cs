namespace Albetia.Engine.Mahjong;

public sealed partial class MahjongGame
{
    /// <summary>Rewrites each step's place; a place that is not as the step expects throws rather
    /// than being overwritten, so a step applied twice or out of order is caught.</summary>
    private void Apply(IReadOnlyList<MahjongStep> steps)
    {
        foreach (MahjongStep step in steps)
        {
            if (_tiles[step.Place] != step.Before)
            {
                throw new InvalidOperationException($"Place {step.Place} is not as the step expects.");
            }

            _tiles[step.Place] = step.After;
            _present[step.Place] = step.After is not null;
        }
    }
}
