namespace Albetia.Engine.Play;
/// <summary>What an emptied tableau column accepts.</summary>
public enum EmptyTableau {
    /// <summary>Anything.</summary>
    AnyCard,

    /// <summary>Only a king.</summary>
    KingsOnly,

    /// <summary>Nothing; empties stay empty.</summary>
    Nothing,
}
