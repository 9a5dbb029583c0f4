namespace Albetia.Engine.Presentation;
/// <summary>A print size, from smallest to largest.</summary>
public enum PrintLevel {
    /// <summary>The standard size.</summary>
    Standard,

    /// <summary>A larger size.</summary>
    Large,

    /// <summary>The largest size.</summary>
    ExtraLarge,
}
