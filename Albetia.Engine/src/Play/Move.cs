namespace Albetia.Engine.Play;

/// <summary>A move as it was made: what was asked for and the steps it expanded to.</summary>
public sealed class Move
{
    public Move(MoveRequest request, IReadOnlyList<Step> steps)
    {
        Request = request;
        Steps = steps;
    }

    public MoveRequest Request { get; }

    public IReadOnlyList<Step> Steps { get; }

    /// <summary>The steps that put the game back as it was before this move.</summary>
    public IReadOnlyList<Step> InverseSteps =>
        Steps.Reverse().Select(step => step.Inverse()).ToArray();

    public override string ToString() => $"{Request}: {string.Join(", ", Steps)}";
}
