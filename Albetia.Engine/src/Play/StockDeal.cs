namespace Albetia.Engine.Play;
/// <summary>How a deal from the stock is arranged.</summary>
public enum StockDeal {
    /// <summary>The flip goes to the waste.</summary>
    ToWaste,

    /// <summary>The flip goes one face up to each tableau column.</summary>
    OneToEachColumn,
}
