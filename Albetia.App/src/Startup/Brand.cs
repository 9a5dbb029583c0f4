namespace Albetia.App.Startup;

/// <summary>Which site the app is shown for; Albetia is the default.</summary>
public enum Brand
{
    Albetia,
    WelriVel,
}
