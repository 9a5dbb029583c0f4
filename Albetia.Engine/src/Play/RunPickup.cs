namespace Albetia.Engine.Play;
/// <summary>How many cards one tap may take off a tableau column.</summary>
public enum RunPickup {
    /// <summary>The top card.</summary>
    TopCardOnly,

    /// <summary>Any run that follows the build rule.</summary>
    FollowsBuild,

    /// <summary>A same-suit descending run, any cards up.</summary>
    SameSuitRun,

    /// <summary>Any number of face-up cards in order.</summary>
    AnyFaceUp,
}
