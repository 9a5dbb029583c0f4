namespace Albetia.Engine.Play;
/// <summary>Counters a game can track.</summary>
public enum GameCounter {
    /// <summary>How many times the stock pile has been recycled.</summary>
    StockRecycles,
}
